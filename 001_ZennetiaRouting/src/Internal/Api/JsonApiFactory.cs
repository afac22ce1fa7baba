/*
 * Maps the APIVersion enum, a version string or a set of candidate versions to the JsonApi
 * instance of each supported version. Every lookup goes through GetInstance(APIVersion), which
 * returns the static Instance of the matching versioned class; the string and candidate overloads
 * scan every enum member and compare against each instance's Version.
 */
namespace Zennetia.Routing.Internal.Api
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class JsonApiFactory
    {
        public enum APIVersion {
            v0_1,
            v1_0,
            v2_0
        };

        public static JsonApi GetInstance(APIVersion apiVersion)
        {
            switch(apiVersion)
            {
                case APIVersion.v0_1:
                    return Api.v0_1.JsonApiV0.Instance;
                case APIVersion.v1_0:
                    return Api.v1_0.JsonApiV1.Instance;
                case APIVersion.v2_0:
                    return Api.v2_0.JsonApiV2.Instance;
                default:
                    throw new ArgumentException($"Unknown API version requested: {apiVersion.ToString()}", nameof(apiVersion));
            }
        }

        /// <summary>
        /// Matches exactly against GetVersionString, so "2.0.0" finds the v2_0 API while "2.0" or
        /// "v2" ends in ArgumentException.
        /// </summary>
        public static JsonApi GetInstance(string apiVersion)
        {
            foreach(APIVersion version in Enum.GetValues(typeof(APIVersion)))
            {
                var json = GetInstance(version);
                if(apiVersion.Equals(json.GetVersionString()))
                {
                    return json;
                }
            }

            throw new ArgumentException($"Unknown api version: {apiVersion}", nameof(apiVersion));
        }

        public static JsonApi GetInstanceFromVersions(params Version[] candidates)
        {
            // Builds the API of every enum member and turns the candidates into a set, so a
            // repeated candidate changes nothing.
            return GetInstanceFromVersions(
                (from JsonApiFactory.APIVersion e in Enum.GetValues(typeof(JsonApiFactory.APIVersion))
                    select GetInstance(e)).ToList(),
                new HashSet<Version>(candidates)
            );
        }

        internal static JsonApi GetInstanceFromVersions(List<JsonApi> jsonApis, HashSet<Version> candidates)
        {
            // Sorting newest first makes First return the highest version found among the
            // candidates: candidates 1.0.0 and 2.0.0 give the v2 API. The sort reorders the
            // caller's list in place, and Version equality counts components, so a candidate new
            // Version(2, 0) does not match the 2.0.0 that JsonApiV2 reports.
            jsonApis.Sort((a,b) => b.Version.CompareTo(a.Version));
            try
            {
                return jsonApis.First(j => candidates.Contains(j.Version));
            }
            catch(InvalidOperationException)
            {
                throw new NotSupportedException("Unable to choose a supported JsonApi from the list of candidate versions");
            }
        }

        /// <summary>
        /// Fixed to the v2_0 member.
        /// </summary>
        public static JsonApi Latest { get; } = GetInstance(APIVersion.v2_0);

        /// <summary>
        /// A deferred query: each enumeration calls GetInstance again for every enum member, in
        /// declaration order.
        /// </summary>
        public static IEnumerable<JsonApi> All { get; } =
            from JsonApiFactory.APIVersion v in Enum.GetValues(typeof(JsonApiFactory.APIVersion))
                select GetInstance(v);
    }
}
