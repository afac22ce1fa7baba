namespace Zennetia.Navigation.Types {
    /// <summary>
    /// Describes the geometrical shape of an object.
    /// </summary>
    public enum GeometryType
    {
        /// <summary>
        /// Point is value 0, the default shape.
        /// </summary>
        Point,
        Disc,
        Line,
        Polygon,
    }
}
