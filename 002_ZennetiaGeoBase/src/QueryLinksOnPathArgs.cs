using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Represents a request for its according <see cref="LinkQueryResult"/>s.
    /// </summary>
    [JSONSerializable]
    class QueryLinksOnPathArgs
    {
        /// <summary>
        /// Public constant; no code here reads it.
        /// </summary>
        public const int MaxSearchDepth = 3;
        /// <summary>
        /// The flags for the query.
        /// </summary>
        [Unobfuscated]
        public enum SearchType
        {
            /// <summary>
            /// Returns only successive segments along the path.
            /// </summary>
            SearchPathOnly,
            /// <summary>
            /// Returns links on either side of each successive segment along the path.
            /// </summary>
            SearchNearbyLinks,
        }

        /// <summary>
        /// Gets or sets the array of link IDs in the path from <see cref="Origin"/> to one of its end.
        /// </summary>
        [Serialize]
        public ulong[] Links { get; set; }
        /// <summary>
        /// Gets or sets the origin of the path.
        /// </summary>
        [Serialize]
        public LatLon Origin { get; set; }
        /// <summary>
        /// Gets or sets the type of the query.
        /// </summary>
        [Serialize]
        public SearchType Type { get; set; }
        /// <summary>
        /// Initializes an instance of <see cref="QueryLinksOnPathArgs"/>.
        /// </summary>
        public QueryLinksOnPathArgs()
        {
        }
        /// <summary>
        /// Initializes an instance of <see cref="QueryLinksOnPathArgs"/> with supplied values.
        /// Uses the <see cref="SearchType.SearchPathOnly"/> type specifier.
        /// </summary>
        /// <param name="origin">The <see cref="Origin"/> being requested.</param>
        /// <param name="links">The <see cref="Links"/> being requested</param>
        public QueryLinksOnPathArgs(LatLon origin, ulong[] links)
        {
            Links = links;
            Origin = origin;
            // Defaults to searching the path only.
            Type = SearchType.SearchPathOnly;
        }
        /// <summary>
        /// Initializes an instance of <see cref="QueryLinksOnPathArgs"/> with supplied values.
        /// </summary>
        /// <param name="origin">The <see cref="Origin"/> being requested.</param>
        /// <param name="links">The <see cref="Links"/> being requested</param>
        /// <param name="type">The <see cref="Type"/> of query to perform.</param>
        public QueryLinksOnPathArgs(LatLon origin, ulong[] links, SearchType type)
        {
            Links = links;
            Origin = origin;
            Type = type;
        }
    }
}
