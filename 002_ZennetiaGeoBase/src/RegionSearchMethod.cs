namespace Zennetia.GeoBase {
    /// <summary>
    /// Generated from gentoken.c - don't modify manually.
    /// </summary>
    internal enum RegionSearchMethod {
        /// <summary>
        /// Unknown is the zero default. A method left unset therefore reads as Unknown.
        /// </summary>
        Unknown = 0,
        NameBeginsWith = 1,
        NameEqualTo = 2,
        Stringless = 3,
    }
}
