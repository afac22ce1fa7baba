using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing;

namespace Zennetia.Sites.Core.Models
{
    /// <summary>
    /// Polygon is pinned to 5 so numeric values stay fixed; don't renumber the members.
    /// </summary>
    public enum YardShape
    {
        Circle,
        Polygon = 5
    }

    public interface ISiteData
    {
        ulong Id { get; }
        LatLon Position { get; }
        string Name { get; }
        string Description { get; }
        string Notes { get; }
        ITag[] Tags { get; }
        IPhoneNumber[] PhoneNumbers { get; }
        IAddress[] Addresses { get; }

        /// <summary>
        /// HasIntersection is reported on its own, apart from whether Intersection is set.
        /// </summary>
        bool? HasIntersection { get; }
        /// <summary>
        /// Corner or Intersection of the addresses referenced.  Will never be populated from a Website as you can't do an reverse intersection lookup on tile
        /// </summary>
        LatLon? Intersection { get; }

        /// <summary>
        /// Appraoches point that can be passed to RouteProvider.GetCalculatedRoute via LatLong.GetRouteValue()
        /// </summary>
        IAccessPath[] AccessPaths { get; } 

        [Obsolete("Gates have been removed from sites")]
        IGate[] Gates { get; }
        /// <summary>
        /// Nullable; this says which of the shape fields below describes the site's area.
        /// </summary>
        YardShape? ShapeType { get; }
        /// <summary>
        /// Polygon points of the yard. An empty polygon may arrive as an empty array.
        /// </summary>
        LatLon[] Yard { get; }
        double? RadiusMeters { get; }
        bool? IsZone { get; }
        double? SpeedLimit { get; }
        IAttributeValue[] AttributeValues { get; }
        string TimeZoneInfo { get; }
        Genesis? GenesisType { get; }
        bool? IsCurated { get; }
        IInternalSiteData InternalData { get; }
    }
}
