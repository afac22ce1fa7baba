using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geometry
{
    /// <summary>
    /// Geometry is a class containing all the geometric geobase implementations.
    /// </summary>
    public abstract class Geometry
    {
        /// <summary>
        /// Well-known-text form, starting with the type name, as in LINESTRING(...).
        /// </summary>
        public abstract string WKT { get; }

        /// <summary>
        /// Gets the bounding box around an entire Geometry.
        /// </summary>
        public abstract BoundingBox BoundingBox { get; }
    }
}
