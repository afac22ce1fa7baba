namespace Zennetia.GeoBase.Internal
{
    using System;

    /// <summary>
    /// Inherited = true lets subclasses pick up the old-version name mapping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = true)]
    public class JSONSerializeVersionSpecific : System.Attribute
    {
        private Version _versionLessThan;

        public string SerializeAs { get; set; } // replace class name with

        /// <summary>
        /// If SerializeAs == null, we will try to remove this suffix from the class name.
        /// If we cannot, then we will return the entire class name.
        /// </summary>
        public string RemoveSuffix { get; set; } // attempt to remove this suffix from from the class name

        /// <summary>
        /// This must be set before appliesForVersion runs, because a null or malformed value throws
        /// when it is parsed. The parsed value is cached on first use, so setting it again later
        /// has no effect.
        /// </summary>
        public string VersionLessThan
        {
            get; set;
        }

        private Version GetVersionLessThan()
        {
            if (_versionLessThan == null)
            {
                _versionLessThan = new Version(VersionLessThan);
            }

            return _versionLessThan;
        }

        /// <summary>
        /// The comparison is strict: a version equal to VersionLessThan does not match, e.g. 1.2
        /// applies for 1.1.9 but not for 1.2.
        /// </summary>
        internal bool appliesForVersion(Version version)
        {
            if (version < GetVersionLessThan())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A non-empty SerializeAs wins over RemoveSuffix, e.g. "RouteV2" with suffix "V2" gives
        /// "Route". EndsWith uses culture-sensitive comparison.
        /// </summary>
        internal string GetClassName(string oldClassName)
        {
            if (!string.IsNullOrEmpty(SerializeAs))
            {
                return SerializeAs;
            }
            if (!string.IsNullOrEmpty(RemoveSuffix)
                && oldClassName.EndsWith(RemoveSuffix))
            {
                return oldClassName.Substring(0, oldClassName.Length - RemoveSuffix.Length);
            }
            return oldClassName;
        }
    }
}
