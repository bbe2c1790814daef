namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Scores the findings about a match (which parts matched, how closely) into a Confidence. A
    /// profile is bound to one confidence (Bind) and each finding raises the score of its part.
    /// </summary>
    public interface IConfidenceProfile
    {
        IConfidenceProfile Bind(Confidence confidence);
        int MaxScore(ConfidencePart part);
        int GoodScore { get; }
        int MinimumScore { get; }

        void StateMatch();
        void RegionMatch();
        void RegionAbsenceImplies();
        void NumberMatch();
        void NumberAbsenceImplies();
        void SearchedNumIsNotInRange();
        void SearchedNumButNoRange();
        void SearchedNumButStripped();
        void PrefixMatch();
        void PrefixAbsenceImplies();
        void SuffixMatch();
        void SuffixAbsenceImplies();
        void TypAftMatch();
        void TypAftAbsenceImplies();
        void TypBefMatch();
        void TypBefAbsenceImplies();
        void TypeBefAndAftAreSwapped();
        void NameMatch();
        void NameAbsenceImplies();
        void NameIsNumberAndMatches();
        void NameEditDistance(int distance, int length);
        void NameDeSpacedDistance(int distance, int length);
        void NameContainsTypAft();
        void NameContainsTypAftAndTypAftNotCorrect();
        void PartOfNameSplitIntoTypAft();
        void NameIsSubstringOfStreet();
        void ReconstructedAddressIsTheSameAsInput();
        void HighwayNumberMatches();
        void HighwayTypeMatches();
        void HighwayFeatureNotKnown();
        void HighwayFeatureIsKnownAndNameIsCorrect();
        void HighwayFeatureIsKnownAndPrefixIsCorrect();
        void HighwayFeatureIsCompletelyMatching();
        void CityMatch();
        void CityAbsenceImplies();
        void CityEditDistance(int distance);
        void CityGeoDistance(double kilometres);
        void CitySoundexMatches();
        void CityFirstTwoLettersMatch();
        void CityFirstLetterMatches();
        void CityFails();
        void CityAndNameIsCorrectButPrefixNoMatch();
        void PCPrefixOnlyMatch();
        void PostcodeEntirelyMatch();
        void PostcodePrefixMatches();
        void PostcodeFirstThreeLettersMatch();
        void PostcodeAbsenceImplies();
        void SuffixAbsentButAbsenceImplies();
        void SubregionAbsenceImplies();
        void SuburbEditDistances(int[] distances);
        void SuburbMisparsedAsCity();
    }
}
