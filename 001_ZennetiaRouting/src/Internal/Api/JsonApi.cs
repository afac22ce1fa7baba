/*
 * Base for each versioned JSON API: subclasses supply the Version and a JsonConverter, and the
 * shared methods derive URL paths and version strings from that Version.
 */
namespace Zennetia.Routing.Internal.Api
{
    using System;

    /// <summary>Public API abstraction</summary>
    public abstract class JsonApi
    {
        public abstract Version Version { get; }

        public abstract JsonConverter JsonConverter { get; }
        
        #region Methods

        /// <summary>
        /// For major version 2 and a procedure whose name is "GetPath", this yields
        /// "/api/v2/getpath".
        /// </summary>
        public string GetUrlPath(RoutingProcedure procedure)
        {
            return $"{GetBaseUrlPath()}/{procedure.ToString().ToLower()}";
        }
        public string GetBaseUrlPath()
        {
            return $"/api/v{UrlVersionString}";
        }
        public string GetVersionString()
        {
            return GetVersionString(Version);
        }
        /// <summary>
        /// By default only the major number appears in URLs, so 2.0.0 and 2.5.0 share "/api/v2";
        /// subclasses may override this.
        /// </summary>
        protected virtual string UrlVersionString => Version.Major.ToString();
        #endregion

        /// <summary>
        /// Always three components, e.g. "2.0.0"; a Version with fewer components throws here.
        /// </summary>
        public static string GetVersionString(Version version)
        {
            return version.ToString(3);
        }
    }
}
