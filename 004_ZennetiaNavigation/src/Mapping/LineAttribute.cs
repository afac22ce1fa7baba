namespace Zennetia.Navigation.Mapping
{
    /// <summary>A line's width (and the gap of a double line) from a zoom level on.</summary>
    public class LineAttribute
    {
        public double ZoomLevel { get; set; }

        public double Width { get; set; }

        public double LineGapWidth { get; set; }
    }
}
