using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Represents a request for its according <see cref="Validity"/>.
    /// </summary>
    [JSONSerializable]
    public class QueryConstraintsArgs
    {
        /// <summary>
        /// Gets or sets the points of the <see cref="StreetLink"/> to query on.
        /// </summary>
        [Serialize]
        public LatLon[] Points { get; set; }
        /// <summary>
        /// Gets or sets the unique ID of the <see cref="StreetLink"/> to query on.
        /// </summary>
        [Serialize]
        public ulong LinkId { get; set; }
        /// <summary>
        /// Initializes an instance of <see cref="QueryConstraintsArgs"/>.
        /// </summary>
        public QueryConstraintsArgs()
        {
        }
        /// <summary>
        /// Initializes an instance of <see cref="QueryConstraintsArgs"/> with supplied values.
        /// </summary>
        /// <param name="points">The <see cref="Points"/> being requested.</param>
        /// <param name="linkId">The <see cref="LinkId"/> being requested</param>
        public QueryConstraintsArgs(LatLon[] points, ulong linkId)
        {
            Points = points;
            LinkId = linkId;
        }
        /// <summary>
        /// Initializes an instance of <see cref="QueryConstraintsArgs"/> with supplied values.
        /// </summary>
        /// <param name="link">Link to fill in <see cref="Points"/> and <see cref="LinkId"/> with.</param>
        public QueryConstraintsArgs(StreetLink link)
        {
            // Only the two endpoints are sent, not the intermediate shape points.
            Points = new[] { link.FirstPoint, link.LastPoint };
            LinkId = link.LinkId;
        }
        /// <summary>
        /// Initializes an instance of <see cref="QueryConstraintsArgs"/> with supplied values.
        /// </summary>
        /// <param name="link">Link to fill in <see cref="Points"/> and <see cref="LinkId"/> with.</param>
        public QueryConstraintsArgs(LogicalStreetLink link)
        {
            // The first point of each sub-link followed by the end point, so n sub-links give n +
            // 1 points.
            Points = ArrayUtils.Append(ArrayUtils.ConvertAll(link.Links, subLink=>subLink.FirstPoint), link.EndPoint);
            LinkId = link.LinkId;
        }
    }
}
