using System.Collections.Generic;
using System.Collections.Immutable;
using Zennetia.GeoBase;
using Xamarin.Forms;

namespace Zennetia.Navigation.Mapping.Annotations
{
    /// <summary>An image on the map (a pin, an icon), at a position, of a size, turned by a rotation.</summary>
    public class ImgAnnotationArgs : IAnnotationArgs
    {
        public AnnotationTag Tag { get; set; }

        public string IconName { get; set; }

        public LatLon Position { get; set; }

        public int Size { get; set; }

        public double Rotation { get; set; }
    }

    /// <summary>
    /// A line on the map: its points in one colour, or features coloured by the value of one of
    /// their attributes (ColorCategory), its width by zoom level.
    /// </summary>
    public class PolylineAnnotationArgs : IAnnotationArgs
    {
        public AnnotationTag Tag { get; set; }

        public IList<LatLon> Points { get; set; }

        public Color Color { get; set; }

        public double LineWidth { get; set; }

        public ImmutableList<LineAttribute> WidthsOnZoomLevel { get; set; } = ImmutableList<LineAttribute>.Empty;

        public string ColorCategory { get; set; }

        public Dictionary<string, Color> ColorsOnCategory { get; } = new Dictionary<string, Color>();

        public PolyLineFeature[] PolyLineFeatures { get; set; }
    }

    /// <summary>A filled area on the map.</summary>
    public class PolygonAnnotationArgs : IAnnotationArgs
    {
        public AnnotationTag Tag { get; set; }

        public LatLon[] Points { get; set; }

        public Color FillColor { get; set; }

        public Color OutlineColor { get; set; }

        public double FillOpacity { get; set; }
    }

    /// <summary>One line of a feature layer, with the attributes its colour is chosen by.</summary>
    public class PolyLineFeature
    {
        public LatLon[] Points { get; set; }

        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
    }

    /// <summary>A layer of image annotations.</summary>
    public interface IPolygonLayer : IMapLayer
    {
    }

    /// <summary>A layer of line annotations.</summary>
    public interface IPolylineLayer : IMapLayer
    {
    }
}
