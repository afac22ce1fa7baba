/*
 * Pairs an API Version with the Uri it is served at and gives the pair value semantics: two
 * instances are equal when both parts are equal, the hash combines both parts, and ToString
 * renders the pair as "2.0.0 => <path>".
 */
namespace Zennetia.Routing.Internal.Api
{
    using System;

    public class ApiVersion
    {
        public ApiVersion(Version version, Uri apiPath)
        {
            Version = version;
            ApiPath = apiPath;
        }

        public Version Version { get; }

        public Uri ApiPath { get; }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a plain
        /// ApiVersion even when both parts match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((ApiVersion)obj);
        }

        public bool Equals(ApiVersion obj)
        {
            if (obj == null)
            {
                return false;
            }

            return Equals(Version, obj.Version) &&
                Equals(ApiPath, obj.ApiPath);
        }

        public override int GetHashCode() =>
            HashUtils.CombineHashCodes(
                HashUtils.GetHashCode(Version),
                HashUtils.GetHashCode(ApiPath)
            );

        /// <summary>
        /// Version.ToString(3) needs at least three components, so a two-part Version such as 2.0
        /// makes this throw an ArgumentException.
        /// </summary>
        public override string ToString() => $"{Version.ToString(3)} => {ApiPath}";
    }
}
