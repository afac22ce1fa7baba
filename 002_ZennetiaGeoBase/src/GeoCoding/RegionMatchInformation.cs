/*
 * Accumulates how a candidate region matched a query: the region levels hit, match errors and
 * their cost, the kind of postcode match, and the fakezips still consistent with every matched
 * region.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding{
    internal class RegionMatchInformation
    {
        /// <summary>
        /// Prefix errors are charged a flat 0.05 here, whatever their Priority.
        /// </summary>
        internal double Cost
        {
            get { return CostOfMatchErrors(MatchErrors, true); }
        }
        /// <summary>
        /// Null means no fakezip constraint has been applied yet; an empty set means none survived
        /// the intersections.
        /// </summary>
        public Set<uint> FakezipsMatched;
        public PostCodeMatchType PostCodeMatch;
        public List<int> RegionLevelsMatched;
        public List<MatchError> MatchErrors;
        public bool MatchesNonPreferredRegions;
        public int StreetNumberToUseForPostCodeLocation;

        public RegionMatchInformation()
        {
            RegionLevelsMatched = new List<int>();
            MatchErrors = new List<MatchError>();
            PostCodeMatch = PostCodeMatchType.NoMatch;
            StreetNumberToUseForPostCodeLocation = -1;
        }

        /// <summary>
        /// List contents are copied, so adding matches to the copy leaves the original's lists
        /// unchanged.
        /// </summary>
        public RegionMatchInformation(RegionMatchInformation other)
        {
            RegionLevelsMatched = new List<int>(other.RegionLevelsMatched);
            FakezipsMatched = other.FakezipsMatched;
            if (other.MatchErrors != null)
            {
                MatchErrors = new List<MatchError>(other.MatchErrors);
            }
            PostCodeMatch = other.PostCodeMatch;
            StreetNumberToUseForPostCodeLocation = other.StreetNumberToUseForPostCodeLocation;
        }

        public void AddMatch(int regionLevel, IEnumerable<MatchError> matchErrors)
        {
            RegionLevelsMatched.Add(regionLevel);
            if (matchErrors != null)
            {
                MatchErrors.AddRange(matchErrors);
            }
        }

        /// <summary>
        /// Example: one prefix error plus one other error of priority 1 costs 1.05 with
        /// standardisePrefixCosts. Without it, the cost is the prefix error's own Priority plus 1.
        /// </summary>
        public static double CostOfMatchErrors(List<MatchError> matchErrors, bool standardisePrefixCosts)
        {
            double cost = 0d;
            foreach (MatchError error in matchErrors)
            {
                if (standardisePrefixCosts && error.ErrorType == MatchType.Prefix)
                {
                    cost += 0.05;
                }
                else
                {
                    cost += error.Priority;
                }
            }
            return cost;
        }

        /// <summary>
        /// An empty argument leaves the state unchanged. The first non-empty set is copied in, and
        /// later ones are intersected with what is kept.
        /// </summary>
        public void FilterByFakezips(Set<uint> fakezips)
        {
            if (fakezips.Count > 0)
            {
                if (FakezipsMatched == null)
                {
                    FakezipsMatched = new Set<uint>(fakezips);
                    return;
                }
                FakezipsMatched = FakezipsMatched.IntersectionWith(fakezips);
            }
        }
    }
}
