/*
 * Turns a packed uint code and a moment into a travel-penalty multiplier.
 * ApproximatedHistoricalTraffic unpacks the code into signed coordinates. It rebuilds a weekly
 * penalty curve as the segment means plus those coordinates weighted by the eigenvector rows, and
 * returns the value for the week segment the moment falls in. DefaultPenaltyTranscoder ignores
 * both inputs and returns 1. Each call recomputes the whole curve, and no field changes after
 * construction.
 */
using System;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Internal.Routing;

namespace App.Geocoding
{
    #region ApproximatedHistoricalTraffic
    class ApproximatedHistoricalTraffic : IPenaltyTranscoder
    {
        readonly uint _numOfEigenVectors;
        readonly uint _numOfSegments;
        readonly uint _bitsPerCoordinate;
        readonly float _maxCoordinateMagnitude;
        readonly float[] _means;
        /// <summary>
        /// Indexed [eigenvector, segment], so it needs at least _numOfEigenVectors rows and
        /// _numOfSegments columns; _means likewise needs one entry per segment.
        /// </summary>
        readonly float[,] _eigenVectors;

        public ApproximatedHistoricalTraffic(uint numOfSegments,
            uint numOfEigenVectors,
            uint bitsPerCoordinate,
            float maxCoordinateMagnitude,
            float[] means,
            float[,] eigenVectors)
        {
            _numOfEigenVectors = numOfEigenVectors;
            _numOfSegments = numOfSegments;
            _bitsPerCoordinate = bitsPerCoordinate;
            _maxCoordinateMagnitude = maxCoordinateMagnitude;
            // The arrays are cloned so later edits to the caller's arrays do not change this
            // transcoder.
            _means = (float[])means.Clone();
            _eigenVectors = (float[,])eigenVectors.Clone();
        }

        #region IPenaltyTranscoder implementation

        public float GetPenaltyFactor(DateTime moment, uint code)
        {
            float[] coordinates = GetSegmentCoordinates(code);
            float[] penalties = ToPenaltyFunctions(coordinates);

            int segment = GetSegment(moment);
            return penalties[segment];
        }

        public PenaltyTranscoderType GetTranscoderType()
        {
            return PenaltyTranscoderType.ApproximatedHistoricalTraffic;
        }

        #endregion
        #region Private members

        private static readonly TimeSpan Week = new TimeSpan(7, 0, 0, 0);

        private float[] ToPenaltyFunctions(float[] coordinatesVector)
        {
            if (coordinatesVector.Length != _numOfEigenVectors)
                throw new InvalidOperationException("Coordinates vector length must be equal to number of eigenvectors");
            
            float[] penaltyFunction = new float[_numOfSegments];
            for (int segment = 0; segment < _numOfSegments; ++segment)
            {
                float sum = 0;
                for (int vect = 0; vect < _numOfEigenVectors; ++vect)
                    sum += coordinatesVector[vect] * _eigenVectors[vect, segment];
                
                // A zero coordinate vector, as produced for code 0, yields the segment means
                // unchanged.
                penaltyFunction[segment] = sum + _means[segment];
            }
            return penaltyFunction;
        }

        public float[] GetSegmentCoordinates(uint code)
        {
            float[] ret = new float[_numOfEigenVectors];
            if (code == 0)
            {
                for (int i = 0; i < _numOfEigenVectors; ++i)
                    ret[i] = 0;
                return ret;
            }

            for (int i = 0; i < _numOfEigenVectors; ++i)
            {
                uint field = code;
                // Coordinates are packed most significant first: with 4 bits and 2 eigenvectors,
                // coordinate 0 sits in bits 7..4 and coordinate 1 in bits 3..0.
                field >>= (int)(_bitsPerCoordinate * (_numOfEigenVectors - 1 - i));

                uint negative = field & MaskOfSign;
                field &= MaskOfValues;
                field &= ~MaskOfSign;
                // Sign-magnitude decode scaled to plus or minus _maxCoordinateMagnitude. With 4
                // bits and code 0xA3, i=0 sees field 0xA: the sign bit 8 is set and the magnitude
                // is 2, giving -2/7 of the maximum. For i=1 the low nibble 3 gives +3/7.
                ret[i] = (float)field / MaskOfValues * _maxCoordinateMagnitude * (negative != 0 ? -1 : 1);
            }
            return ret;
        }

        uint MaskOfValues
        {
            get
            {
                // maximium of 32 bits in single unsigned integer
                uint mask = uint.MaxValue;
                // if we shift by 3, we create 29 '1's in front of unsigned integer, where first of them will be redundant sign
                mask <<= 32 - (int)_bitsPerCoordinate + 1;
                // shift it back to cut off sign bits
                mask >>= 32 - (int)_bitsPerCoordinate + 1;
                // Leaves the low _bitsPerCoordinate-1 bits set; for 4 bits, shifting by 29 and
                // back yields 7.
                return mask;
            }
        }

        uint MaskOfSign
        {
            get
            {
                uint mask = 1;
                // The top bit of each coordinate field carries its sign, e.g. 8 for 4 bits.
                mask <<= (int)_bitsPerCoordinate - 1;
                return mask;
            }
        }

        int GetSegment(DateTime moment)
        {
            // get to the last sunday
            int daysBack = -(int)moment.DayOfWeek;
            // Measures from midnight of the most recent Sunday, which is today if the moment is on
            // a Sunday, so segment 0 starts at Sunday 00:00.
            DateTime midnight = moment.Subtract(moment.TimeOfDay);
            DateTime lastSunday = midnight.AddDays(daysBack);
            long ticksAfterSunday = moment.Ticks - lastSunday.Ticks;
            long segmentLength = Week.Ticks / _numOfSegments;
            // With 168 segments each spans one hour; Tuesday 10:30 is 58.5 hours after Sunday
            // midnight, giving segment 58.
            return (int)(ticksAfterSunday / segmentLength);
        }
        #endregion
    }
    #endregion

    #region None
    class DefaultPenaltyTranscoder : IPenaltyTranscoder
    {
        #region IPenaltyTranscoder Members

        public float GetPenaltyFactor(DateTime moment, uint code)
        {
            // A factor of 1 leaves edge costs unchanged at any time.
            return 1;
        }

        public PenaltyTranscoderType GetTranscoderType()
        {
            return PenaltyTranscoderType.None;
        }

        #endregion
    }
    #endregion
}
