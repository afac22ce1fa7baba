namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Unknown is value 0, so an unset ResourceKind reads as Unknown. TransformUrl on both the tile
    /// server and the resource manager takes this kind, and the kind can change how a URL is
    /// rewritten.
    /// </summary>
    public enum ResourceKind
    {
        /// <summary>
        /// Unknown item.
        /// </summary>
        Unknown,

        /// <summary>
        /// Map style defined in a .json file.
        /// </summary>
        Style,

        /// <summary>
        /// Style source. TileSet.json style metadata.
        /// </summary>
        Source,

        /// <summary>
        /// Raster map tile (png/jpg) or vector map tile. https://www.mapbox.com/developers/vector-tiles/
        /// </summary>
        Tile,

        /// <summary>
        /// Glyph resource file. A PBF file used for rendering fonts.
        /// </summary>
        Glyphs,

        /// <summary>
        /// SpriteImage image sheet which collections multiple small images (png) into one large image.
        /// Can contain icons for use on the map, such as POI icons.
        /// </summary>
        SpriteImage,

        /// <summary>
        /// SpriteJSON JSON file which has data relating to an associated sprite image PNG.
        /// </summary>
        SpriteJSON,

        /// <summary>
        /// Other types of image files which are not part of a glyph or image sheet.
        /// </summary>
        Image,
    }
}
