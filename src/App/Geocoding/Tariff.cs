/*
 * Prices a count of units by link event kind: the constructors set threshold, kind and units,
 * Charge picks a rate per kind, and Equals and GetHashCode compare all three fields.
 */
namespace App.Geocoding {
    internal class Tariff {

        public int Threshold = DefaultThreshold;
        public LinkEventKind Mode = LinkEventKind.Unknown;
        public int Units = 0;

        internal const double UnitRate = 1.0;
        internal const double DoubleRate = 2.0;
        internal const double TierRate = 0.1;
        internal const double DiscountFactor = 0.95;

        internal const int TierLimit = 8;
        internal const int DefaultThreshold = 8;

        public Tariff(LinkEventKind mode, int units) {
            // Zero units forces Unknown, so Charge is 0.0 and zero-unit tariffs with the same
            // threshold are equal whatever mode was passed.
            Mode = units == 0 ? LinkEventKind.Unknown : mode;
            Units = units;
        }

        public Tariff(int threshold, LinkEventKind mode, int units) {
            Threshold = threshold;
            Mode = units == 0 ? LinkEventKind.Unknown : mode;
            Units = units;
        }

        public double Charge {
            get {
                switch (Mode) {
                    case LinkEventKind.Paused:
                        return Units * UnitRate;
                    case LinkEventKind.Started:
                        // For 10 units, Min(8, 10) * 0.1 gives 0.8. Then 1 / (10 - 8) is integer
                        // division and gives 0, so (1 - 0) * 0.1 adds 0.1, for a total of 0.9.
                        return System.Math.Min(TierLimit, Units) * TierRate
                            + (Units > DefaultThreshold ? (1 - 1 / (Units - DefaultThreshold)) * TierRate : 0.0);
                    case LinkEventKind.Resumed:
                        return Units * DiscountFactor;
                    case LinkEventKind.Finished:
                        return Units * DoubleRate;
                    default:
                        return 0.0;
                }
            }
        }

        public override bool Equals(object obj) {
            Tariff policy = obj as Tariff;

            return policy != null && Threshold == policy.Threshold && Mode == policy.Mode && Units == policy.Units;
        }

        public override int GetHashCode() {
            // Uses the same three fields that Equals compares, so equal tariffs get equal hashes.
            return Threshold + 16 * (int) Mode + 256 * Units;
        }
    }
}
