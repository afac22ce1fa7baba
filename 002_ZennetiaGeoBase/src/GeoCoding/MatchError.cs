/*
 * Describes one match error as a region level, a match type and a size, and turns it into a
 * priority cost where lower is better. Each type's cost grows linearly with its size, except
 * prefix errors, whose cost grows slowly and levels off. Equality and hashing use all three
 * fields.
 */
using System;
using System.Linq;

namespace Zennetia.GeoBase.Geocoding
{  
    class MatchError
    {
        // A lower priority is better, so a higher scale factor results in a worse error
        internal const double FuzzyPriorityScaleFactor = 1;
        internal const double FuzzyTokenPriorityScaleFactor = 2;
        internal const double PrefixPriorityScaleFactor = 0.05;
        internal const double NeighbourPriorityScaleFactor = 0.95;
        internal const double ApproxSubstitutePriorityScaleFactor = 1.2;
        internal const double DuplicatePriorityScaleFactor = 1.4;
        internal const double SkipTokenPriorityScaleFactor = 1.5;
        internal const int MaxErrorSizeForPriority = 8;
        /// <summary>
        /// Region level used by the constructor that takes no level.
        /// </summary>
        internal const int InapplicableRegionLevel = 8;

        public int RegionLevel;
        public MatchType ErrorType;
        public int ErrorSize;

        public MatchError(MatchType type, int size)
        {
            RegionLevel = InapplicableRegionLevel;
            // A size of 0 always becomes Exact, whose priority falls to the default case and is 0.
            ErrorType = size == 0 ? MatchType.Exact : type;
            ErrorSize = size;
        }

        public MatchError(int level, MatchType type, int size)
        {
            RegionLevel = level;
            ErrorType = size == 0 ? MatchType.Exact : type;
            ErrorSize = size;
        }

        public double Priority
        {
            get
            {
                switch (ErrorType)
                {
                    case MatchType.Fuzzy:
                        return ErrorSize*FuzzyPriorityScaleFactor;

                    case MatchType.Prefix:
                        // Sizes up to 8 cost 0.05 each. Beyond that, the extra part tends toward
                        // 0.05: size 9 gives 0.4, and size 10 gives 0.4 + 0.5 × 0.05 = 0.425.
                        var cost = Math.Min(MaxErrorSizeForPriority, ErrorSize)*PrefixPriorityScaleFactor;
                        if (ErrorSize > MaxErrorSizeForPriority)
                            cost += (1.0 - 1.0/(ErrorSize - MaxErrorSizeForPriority))*PrefixPriorityScaleFactor;
                        return cost;

                    case MatchType.Neighbour:
                        return ErrorSize*NeighbourPriorityScaleFactor;

                    case MatchType.FuzzyToken:
                        return ErrorSize*FuzzyTokenPriorityScaleFactor;

                    case MatchType.ApproximateSubstitution:
                        return ErrorSize*ApproxSubstitutePriorityScaleFactor;

                    case MatchType.DuplicateToken:
                        return ErrorSize*DuplicatePriorityScaleFactor;

                    case MatchType.SkipToken:
                        return ErrorSize*SkipTokenPriorityScaleFactor;

                    default:
                        return 0;
                }
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as MatchError;
            if (other == null)
                return false;

            return RegionLevel == other.RegionLevel &&
                   ErrorType == other.ErrorType &&
                   ErrorSize == other.ErrorSize;
        }

        public override int GetHashCode()
        {
            // Puts the level in the low bits, the type times 16 above it and the size times 256
            // above that.
            return RegionLevel + (((int)ErrorType) * 16) + (ErrorSize * 256);
        }
    }
}
