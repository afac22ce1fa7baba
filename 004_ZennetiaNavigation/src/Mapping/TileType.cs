namespace Zennetia.Navigation.Mapping
{
    public enum TileType
    {
        /// <summary>
        /// Unknown is value 0, the value of an unset field.
        /// </summary>
        Unknown,
        /// <summary>
        /// Raster tiles which renders as PNG or JPG
        /// </summary>
        Raster,
        /// <summary>
        /// Vector tiles which does not render as PNG or JPG 
        /// </summary>
        Vector,
    }
}
