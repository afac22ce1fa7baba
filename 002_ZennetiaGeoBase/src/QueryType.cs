namespace Zennetia.GeoBase {
    /// <summary>
    /// Generated from /regress/repositories/repository.c - don't modify manually.
    /// </summary>
    public enum QueryType {
        /// <summary>
        /// The order of these values must match the native repository code. They are passed as
        /// plain integers.
        /// </summary>
        GREATER = 0,
        LESS = 1,
        EQUALS = 2,
        CONTAINS = 3,
    }
}
