/*
 * Tile kinds with implicit values: Raster 0 and Vector 1.
 */
namespace Zennetia.GeoBase.GeoStream.Server {
    using Zennetia.GeoBase.Repositories;
    using Zennetia.GeoBase.Exceptions;
    using Zennetia.GeoBase.Compiler;
    using Zennetia.GeoBase.Navigation;
    using Zennetia.GeoBase.Serialization;
    using Zennetia.GeoBase.Diagnostics;
    using Zennetia.GeoBase.Internal;

    [Unobfuscated]
    internal enum TileType {
        /// <summary>
        /// Inserting a member here would shift Vector's value.
        /// </summary>
        Raster,
        Vector,
    }
}
