/*
 * Row type for the Mapbox tiles table, filled through column aliases in
 * MapboxMapResourceCache.IsMapTileCached. Only whether a row exists is used.
 */
using SQLite;

namespace Zennetia.Navigation.Mapping
{
    public class MapTile
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string UrlTemplate { get; set; }

        public int TileX { get; set; }

        public int TileY { get; set; }

        public int ZoomLevel { get; set; }

        public long DataSize { get; set; }

        public bool IsCompressed { get; set; }
    }
}
