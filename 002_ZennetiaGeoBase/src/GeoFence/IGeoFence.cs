using Zennetia.GeoBase;
namespace Zennetia.GeoBase.GeoFence {
    /// <summary>Represents a geofence.</summary>
    public interface IGeoFence {
        /// <summary>Determine whether a point is within the geofence.</summary>
        bool Contains(LatLon point);

        /// <summary>Computes a bounding box for this geofence.</summary>
        BoundingBox BoundingBox { get; }
    }
}
