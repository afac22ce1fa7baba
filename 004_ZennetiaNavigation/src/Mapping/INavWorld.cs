/*
 * Sits over the navigation map and converts between screen points and coordinates. It adds, finds
 * and removes annotations by Guid or by type, and controls zoom and the style URL. It also queries
 * traffic along several points, at one point or inside a screen box. Each add call returns a Guid,
 * which callers keep and later pass to RemoveAnnotation and GetAnnotation.
 */
using System;
using System.Collections.Immutable;
using Zennetia.GeoBase;
using Zennetia.Navigation.Mapping.Annotations;
using Xamarin.Forms;
using LanguageExt;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Zennetia.Navigation.Mapping
{
    public interface INavWorld : IDisposable
    {
        Point LatLonToPoint(LatLon location);

        LatLon PointToLatLon(Point point);

        Guid AddAnnotation(IAnnotationArgs annotationArgs);

        /// <summary>
        /// The sibling must already be an annotation on the map, because the new one is placed
        /// below it in draw order.
        /// </summary>
        Guid AddAnnotationBelow(IAnnotationArgs annotationArgs, IMapAnnotation sibling);

        Guid AddAnnotationAbove(IAnnotationArgs annotationArgs, IMapAnnotation sibling);

        void RemoveAnnotation(Guid id);

        IMapAnnotation GetAnnotation(Guid id);

        /// <summary>
        /// Looks up annotations by their runtime type rather than by Guid.
        /// </summary>
        IMapAnnotation GetFirstAnnotation(Type type);

        IMapAnnotation GetLastAnnotation(Type type);

        void ZoomIn();

        void ZoomOut();

        double MaxZoomLevel();

        double MinZoomLevel();

        double ZoomLevel { get; }

        void SetZoomLevel(double zoomLevel);

        LatLon ZoomTo(BoundingBox boundingBox, double tilt, double heading);

        /// <summary>
        /// Returns an Option, so callers must handle the case where there is no vehicle marker.
        /// </summary>
        Option<ImgMapAnnotation> GetVehicleMarker();

        LatLon GetCenter();

        double GetHeading();

        void SetStyleUrl(string url);

        ImmutableList<Traffic> QueryTrafficInfo(LatLon[] points, string roadName = "");
        ImmutableList<Traffic> QueryTrafficInfo(LatLon point, string roadName = "");
        ImmutableList<Traffic> QueryTrafficInfo(Rectangle box, string roadName = "");
        bool IsStyleLoaded();
    }
}
