using System;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;

namespace Zennetia.Sites.Core.Models
{
    /// <summary>
    /// Describes how to reach or leave a site. Approach points and departure points are kept in
    /// separate arrays, and IsApproach and IsDeparture report which kind this path is. Snap
    /// behaviours apply to the whole path. Id should follow the request builder's naming where
    /// possible, so paths can be matched up again later.
    /// </summary>
    public interface IAccessPath
    {
        /// <summary>
        /// String containing a unique id, in the same manner as AccessPathRequestBuilder.GetNameString() where possible
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Id representing the site this should be applied to.  If Approach points are set, it will be used to represent the departure location
        /// </summary>
        Guid OriginLocationId { get; set; }

        /// <summary>
        /// If Approach points are set, this will be used to represent the departure location
        /// </summary>    
        [Obsolete("Gates have been removed from sites, so this will always be null")]
        Guid? RemoteLocationId { get; set; } 

        /// <summary>
        /// Whether or not this is an approach path
        /// </summary>
        bool IsApproach { get; }

        /// <summary>
        /// Whether or not this is a departure path
        /// </summary>
        bool IsDeparture { get; }

        /// <summary>
        /// List of points representing how to approach the location or gate that can be passed to PathPoints
        /// </summary>
        IAccessPathPoint[] ApproachPoints { get; set; }

        /// <summary>
        /// List of points representing how to depart the location or gate that can be passed to PathPoints
        /// </summary>
        IAccessPathPoint[] DeparturePoints { get; set; }

        /// <summary>
        /// Whether or not the access path should be snapped and/or blocked at any point.  Can be passed directly to RequestPoint.SnapBehaviours
        /// </summary>
        RequestPoint.Snap[] SnapBehaviours { get; set; }
    }
}
