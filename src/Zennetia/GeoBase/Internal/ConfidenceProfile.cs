namespace Zennetia.GeoBase.Internal
{
    using System;

    /// <summary>
    /// The default scoring: out of 100, the street name weighs most (30), then city (15), number,
    /// region and postcode (10 each); a part absent from both sides scores a little under a match.
    /// </summary>
    internal class ConfidenceProfile : IConfidenceProfile
    {
        private readonly Country country;
        private readonly Confidence target;

        protected ConfidenceProfile(Country country, Confidence target)
        {
            this.country = country;
            this.target = target;
        }

        public static IConfidenceProfile GetProfile(Country country)
        {
            return new ConfidenceProfile(country, null);
        }

        public virtual IConfidenceProfile Bind(Confidence confidence)
        {
            return new ConfidenceProfile(country, confidence);
        }

        public virtual int MaxScore(ConfidencePart part)
        {
            switch (part)
            {
                case ConfidencePart.name: return 30;
                case ConfidencePart.city: return 15;
                case ConfidencePart.num:
                case ConfidencePart.region:
                case ConfidencePart.postcode: return 10;
                default: return 5;
            }
        }

        public virtual int GoodScore { get { return 80; } }

        public virtual int MinimumScore { get { return 40; } }

        protected void Award(ConfidencePart part, int points)
        {
            if (target != null && points > 0)
                target.Award(part, points);
        }

        private static int Scaled(int max, int distance, int length)
        {
            return length <= 0 ? 0 : Math.Max(0, max - max * distance / length);
        }

        public void StateMatch() { Award(ConfidencePart.region, 10); }
        public void RegionMatch() { Award(ConfidencePart.region, 10); }
        public void RegionAbsenceImplies() { Award(ConfidencePart.region, 8); }
        public void NumberMatch() { Award(ConfidencePart.num, 10); }
        public void NumberAbsenceImplies() { Award(ConfidencePart.num, 8); }
        public void SearchedNumIsNotInRange() { Award(ConfidencePart.num, 4); }
        public void SearchedNumButNoRange() { Award(ConfidencePart.num, 6); }
        public void SearchedNumButStripped() { Award(ConfidencePart.num, 3); }
        public void PrefixMatch() { Award(ConfidencePart.pref, 5); }
        public void PrefixAbsenceImplies() { Award(ConfidencePart.pref, 4); }
        public void SuffixMatch() { Award(ConfidencePart.suff, 5); }
        public void SuffixAbsenceImplies() { Award(ConfidencePart.suff, 4); }
        public void TypAftMatch() { Award(ConfidencePart.af, 5); }
        public void TypAftAbsenceImplies() { Award(ConfidencePart.af, 4); }
        public void TypBefMatch() { Award(ConfidencePart.bf, 5); }
        public void TypBefAbsenceImplies() { Award(ConfidencePart.bf, 4); }

        public void TypeBefAndAftAreSwapped()
        {
            Award(ConfidencePart.af, 4);
            Award(ConfidencePart.bf, 4);
        }

        public void NameMatch() { Award(ConfidencePart.name, 30); }
        public void NameAbsenceImplies() { Award(ConfidencePart.name, 25); }
        public void NameIsNumberAndMatches() { Award(ConfidencePart.name, 30); }
        public void NameEditDistance(int distance, int length) { Award(ConfidencePart.name, Scaled(28, distance, length)); }
        public void NameDeSpacedDistance(int distance, int length) { Award(ConfidencePart.name, Scaled(25, distance, length)); }
        public void NameContainsTypAft() { Award(ConfidencePart.name, 25); }
        public void NameContainsTypAftAndTypAftNotCorrect() { Award(ConfidencePart.name, 20); }
        public void PartOfNameSplitIntoTypAft() { Award(ConfidencePart.name, 25); }
        public void NameIsSubstringOfStreet() { Award(ConfidencePart.name, 15); }
        public void ReconstructedAddressIsTheSameAsInput() { Award(ConfidencePart.name, 30); }
        public void HighwayNumberMatches() { Award(ConfidencePart.name, 25); }
        public void HighwayTypeMatches() { Award(ConfidencePart.name, 5); }
        public void HighwayFeatureNotKnown() { Award(ConfidencePart.name, 15); }
        public void HighwayFeatureIsKnownAndNameIsCorrect() { Award(ConfidencePart.name, 25); }
        public void HighwayFeatureIsKnownAndPrefixIsCorrect() { Award(ConfidencePart.name, 25); }
        public void HighwayFeatureIsCompletelyMatching() { Award(ConfidencePart.name, 30); }
        public void CityMatch() { Award(ConfidencePart.city, 15); }
        public void CityAbsenceImplies() { Award(ConfidencePart.city, 12); }
        public void CityEditDistance(int distance) { Award(ConfidencePart.city, 15 - 3 * distance); }

        /// <summary>A city found near the requested one: 10, less 1 per 5 km away.</summary>
        public void CityGeoDistance(double kilometres) { Award(ConfidencePart.city, 10 - (int)(kilometres / 5)); }

        public void CitySoundexMatches() { Award(ConfidencePart.city, 8); }
        public void CityFirstTwoLettersMatch() { Award(ConfidencePart.city, 4); }
        public void CityFirstLetterMatches() { Award(ConfidencePart.city, 2); }
        public void CityFails() { }
        public void CityAndNameIsCorrectButPrefixNoMatch() { Award(ConfidencePart.postcode, 3); }
        public void PCPrefixOnlyMatch() { Award(ConfidencePart.city, 6); }
        public void PostcodeEntirelyMatch() { Award(ConfidencePart.postcode, 10); }
        public void PostcodePrefixMatches() { Award(ConfidencePart.postcode, 7); }
        public void PostcodeFirstThreeLettersMatch() { Award(ConfidencePart.postcode, 5); }
        public void PostcodeAbsenceImplies() { Award(ConfidencePart.postcode, 8); }
        public void SuffixAbsentButAbsenceImplies() { Award(ConfidencePart.postcode, 9); }
        public void SubregionAbsenceImplies() { Award(ConfidencePart.subregion, 5); }

        /// <summary>5 for suburbs that all match, less the mean edit distance.</summary>
        public void SuburbEditDistances(int[] distances)
        {
            if (distances.Length == 0)
                return;
            long total = 0;
            foreach (var distance in distances)
                total += distance;
            Award(ConfidencePart.subregion, (int)Math.Max(0, 5 - total / distances.Length));
        }

        public void SuburbMisparsedAsCity()
        {
            Award(ConfidencePart.subregion, 5);
            Award(ConfidencePart.city, 12);
        }
    }
}
