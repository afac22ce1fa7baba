/*
 * Polygon categories as bit values, not marked Flags. ALL, 255, sets all eight low bits.
 */
namespace Zennetia.GeoBase {
    public enum PolygonType {
        LARGE_WATER = 1,
        SMALL_WATER = 2,
        LAND = 4,
        LARGE = 8,
        SMALL = 16,
        SIMPLE = 32,
        SUPER_SIMPLE = 64,
        ALL = 255
    }
}
