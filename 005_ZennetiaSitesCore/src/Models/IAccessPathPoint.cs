using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;

namespace Zennetia.Sites.Core.Models
{
    /// <summary>
    /// One point along an access path. The two link ids tie the point to the road links before and
    /// after it. IsKeyPoint marks a point that navigation must pass.
    /// </summary>
    public interface IAccessPathPoint
    {
        /// <summary>
        /// LatLon of the point on the map
        /// </summary>
        LatLon Point { get; set; }

        /// <summary>
        /// The type of Path Point this is
        /// </summary>
        PathPoint.PointType PointType { get; set; }

        /// <summary>
        /// Whether or not the site should be snapped to a road segment
        /// </summary>
        bool IsOnStreet { get; set; }

        /// <summary>
        /// Whether or not this point must be passed by when navigating the path
        /// </summary>
        bool IsKeyPoint { get; set; }

        /// <summary>
        /// ulong of the link associated with this point
        /// </summary>
        ulong PreviousLinkId { get; set; }

        /// <summary>
        /// ulong of the next link that must be travelled on to get to this point
        /// </summary>
        ulong NextLinkId { get; set; }
    }
}
