/*
 * Base search source for queries that join an outer and an inner part with a relation phrase such
 * as " near " or " in ". IsRelativeQuery finds the earliest relation after the start of the query,
 * splits around it and maps it to Near or In. IsApplicableToSearch also requires the subclass to
 * accept the outer part. When applicable, every other result type is ignored.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Mapping;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    public abstract class RelativeSource : LocationSearchSource
    {
        const int SearchPriority = 70;

        public enum RelativeQueryType
        {
            Near,
            In
        }

        /// <summary>
        /// Keys are padded with spaces so only whole words match; "dining" does not match " in ",
        /// but "cafes in town" does.
        /// </summary>
        static Dictionary<string, RelativeQueryType> __relationMappings;
        
        static RelativeSource()
        {
            __relationMappings = new Dictionary<string, RelativeQueryType>();
            __relationMappings[" near "] = RelativeQueryType.Near;
            __relationMappings[" close to "] = RelativeQueryType.Near;
            __relationMappings[" around "] = RelativeQueryType.Near;
            __relationMappings[" on "] = RelativeQueryType.Near;
            __relationMappings[" in "] = RelativeQueryType.In;
        }

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            // Always creates a POI relative operation; RelativePoiSource overrides this with the
            // same behaviour.
            return new RelativePoiSearchOperation(args as LocationSearchArgs);
        }

        public sealed override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            var searchArgs = args as LocationSearchArgs;
            if (searchArgs != null)
            {
                string outerQuery, relativeQuery;
                RelativeQueryType relativeType;
                return IsRelativeQuery(searchArgs.Query, out outerQuery, out relativeQuery, out relativeType) && IsValidOuterQuery(outerQuery, relativeType, args);
            }

            return false;
        }

        public override LocationSearch.ResultType HandledResultTypes
        {
            get { return LocationSearch.ResultType.RelativeLocalPointOfInterest; }
        }

        internal static bool IsRelativeQuery(string query, out string outQuery, out string relativeQuery, out RelativeQueryType relativeType)
        {
            query = query.Trim();

            var foundRelation = String.Empty;
            int indexOfFoundRelation = -1;

            foreach (string relation in __relationMappings.Keys)
            {
                // Matching runs on a lowercase copy, and the index found is then used to cut the
                // trimmed original.
                int relationIndex = query.ToLower().IndexOf(relation, StringComparison.Ordinal);

                // The index must be greater than 0, so there is always some outer text before the
                // relation.
                if (relationIndex > 0)
                {
                    // The earliest relation wins. For example, "coffee near shops in town" splits
                    // at " near " into "coffee" and "shops in town".
                    if (relationIndex < indexOfFoundRelation || indexOfFoundRelation < 0)
                    {
                        indexOfFoundRelation = relationIndex;
                        foundRelation = relation;
                    }
                }
            }

            if (indexOfFoundRelation > 0)
            {
                // The outer part is lowercased, while the inner part keeps its case for the nested
                // search.
                outQuery = query.Substring(0, indexOfFoundRelation).ToLower().Trim();
                relativeQuery = query.Substring(indexOfFoundRelation + foundRelation.Length).Trim();
                relativeType = __relationMappings[foundRelation];

                // A relation at the very end, with nothing after it, falls through and fails.
                if (relativeQuery.Length > 0)
                {
                    return true;
                }
            }

            // On failure the whole trimmed query is returned as the outer part, and the type
            // defaults to Near.
            outQuery = query;
            relativeQuery = string.Empty;
            relativeType = RelativeQueryType.Near;
            return false;
        }

        public abstract bool IsValidOuterQuery(string outerQuery, RelativeQueryType relativeType, LocationSearchBaseArgs args);

        public override int PriorityForSearch(LocationSearchBaseArgs args)
        {
            return SearchPriority;
        }

        public override LocationSearch.ResultType GetIgnoredTypesForApplicableSearches(LocationSearchBaseArgs args)
        {
            // Every result type except relative POI is reported as ignored for searches this
            // source accepts.
            return LocationSearch.ResultType.All & ~LocationSearch.ResultType.RelativeLocalPointOfInterest;
        }
    }
}
