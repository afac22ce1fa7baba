/*
 * Scoring contract for geocoding confidence. ConfidencePart names ten address parts, and each
 * profile method returns an array of (part, int) pairs, so one rule can touch several parts at
 * once. The methods group into absence rules, match rules and rules for particular situations,
 * some taking distances or lengths so the answer can vary with them. IConfidenceProfileProvider
 * hands out the profile to use.
 */
namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// Members take values 0 to 9 in order, num first, so inserting one renumbers every later
    /// member.
    /// </summary>
    public enum ConfidencePart
    {
        num,
        bf,
        pref,
        name,
        suff,
        af,
        city,
        region,
        postcode,
        subregion,

    }

    public interface IConfidenceProfile
    {
        /// <summary>
        /// Three profile-wide values, one of each type: a ConfidenceDetails, a double threshold and
        /// an int score.
        /// </summary>
        ConfidenceDetails PerfectConfidence { get; }
        double ConsiderThreshold { get; }
        int GoodScore { get; }

        /// <summary>
        /// Absence rules: ten methods, one for each part missing from the input.
        /// </summary>
        Pair<ConfidencePart, int>[] PrefixAbsenceImplies();
        Pair<ConfidencePart, int>[] TypBefAbsenceImplies();
        Pair<ConfidencePart, int>[] NameAbsenceImplies();
        Pair<ConfidencePart, int>[] TypAftAbsenceImplies();
        Pair<ConfidencePart, int>[] SuffixAbsenceImplies();
        Pair<ConfidencePart, int>[] CityAbsenceImplies();
        Pair<ConfidencePart, int>[] RegionAbsenceImplies();
        Pair<ConfidencePart, int>[] PostcodeAbsenceImplies();
        Pair<ConfidencePart, int>[] NumberAbsenceImplies();
        Pair<ConfidencePart, int>[] SubregionAbsenceImplies();

        /// <summary>
        /// Match rules: one per part, with PostcodeEntirelyMatch for a whole postcode, plus
        /// StateMatch.
        /// </summary>
        Pair<ConfidencePart, int>[] PrefixMatch();
        Pair<ConfidencePart, int>[] TypBefMatch();
        Pair<ConfidencePart, int>[] NameMatch();
        Pair<ConfidencePart, int>[] TypAftMatch();
        Pair<ConfidencePart, int>[] SuffixMatch();
        Pair<ConfidencePart, int>[] CityMatch();
        Pair<ConfidencePart, int>[] RegionMatch();
        Pair<ConfidencePart, int>[] PostcodeEntirelyMatch();
        Pair<ConfidencePart, int>[] NumberMatch();
        Pair<ConfidencePart, int>[] SubregionMatch();
        Pair<ConfidencePart, int>[] StateMatch();

        /// <summary>
        /// Situation rules; those with parameters let the returned pairs depend on a measured
        /// value, such as edit distances or the kilometres given to CityGeoDistance, and
        /// NameEditDistance also receives the name length so the result can scale with it.
        /// </summary>
        Pair<ConfidencePart, int>[] SuburbEditDistances(int[] dists);
        Pair<ConfidencePart, int>[] SuburbMisparsedAsCity();
        Pair<ConfidencePart, int>[] SearchedNumIsNotInRange();
        Pair<ConfidencePart, int>[] SearchedNumButNoRange();
        Pair<ConfidencePart, int>[] SearchedNumButStripped();
        Pair<ConfidencePart, int>[] TypeBefAndAftAreSwapped();
        Pair<ConfidencePart, int>[] CityEditDistance(int dist);
        Pair<ConfidencePart, int>[] CityGeoDistance(double kms);
        Pair<ConfidencePart, int>[] PCPrefixOnlyMatch();
        Pair<ConfidencePart, int>[] CitySoundexMatches();
        Pair<ConfidencePart, int>[] CityFirstTwoLettersMatch();
        Pair<ConfidencePart, int>[] CityFirstLetterMatches();
        Pair<ConfidencePart, int>[] HighwayNumberMatches();
        Pair<ConfidencePart, int>[] HighwayFeatureNotKnown();
        Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndPrefixIsCorrect();
        Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndNameIsCorrect();
        Pair<ConfidencePart, int>[] HighwayFeatureIsCompletelyMatching();
        Pair<ConfidencePart, int>[] HighwayTypeMatches();
        Pair<ConfidencePart, int>[] NameIsNumberAndMatches();
        Pair<ConfidencePart, int>[] NameEditDistance(int dist, int nameLength);
        Pair<ConfidencePart, int>[] NameContainsTypAft();
        Pair<ConfidencePart, int>[] NameContainsTypAftAndTypAftNotCorrect();
        Pair<ConfidencePart, int>[] PartOfNameSplitIntoTypAft();
        Pair<ConfidencePart, int>[] NameIsSubstringOfStreet();
        Pair<ConfidencePart, int>[] NameDeSpacedDistance(int dist, int nameLength);
        Pair<ConfidencePart, int>[] PostcodePrefixMatches();
        Pair<ConfidencePart, int>[] PostcodeFirstThreeLettersMatch();
        Pair<ConfidencePart, int>[] CityAndNameIsCorrectButPrefixNoMatch();
        Pair<ConfidencePart, int>[] CityFails();
        Pair<ConfidencePart, int>[] SuffixAbsentButAbsenceImplies();
        Pair<ConfidencePart, int>[] ReconstructedAddressIsTheSameAsInput();
    }

    public interface IConfidenceProfileProvider
    {
        IConfidenceProfile ConfidenceProfile { get; }
    }
}
