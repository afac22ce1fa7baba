/*
 * Kinds of token match a search can record, from Exact to SkipToken.
 */
namespace Zennetia.GeoBase.Geocoding
{
    internal enum MatchType
    {
        Exact,
        Prefix,
        Fuzzy,
        Neighbour,
        FuzzyToken,
        OptionalToken,
        ApproximateSubstitution,
        DuplicateToken,
        SkipToken
    }

}
