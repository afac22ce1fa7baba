using System;
using Xamarin.Forms;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Mapping;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Platform map view contract. It is IDisposable, so the owner disposes it when the view goes
    /// away.
    /// </summary>
    public interface IMap : IDisposable
    {
        /// <summary>
        /// Fires when a single tap is observed on the map. Provides the coordinates of the
        /// tap in the map view as a Point.
        /// </summary>
        event Action<Point> OnTapped;

        /// <summary>
        /// Fires when a double tap is observed on the map. Provides the coordinates of the
        /// tap in the map view as a Point.
        /// </summary>
        event Action<Point> OnDoubleTapped;

        /// <summary>
        /// Fires when a tap is observed on the map for an extended period. Provides the coordinates of the
        /// tap in the map view as a Point.
        /// </summary>
        event Action<Point> OnLongTapped;

        bool IsAntiAliased { get; set; }
        /// <summary>
        /// Gesture state is settable from outside, so whatever handles gestures keeps IsPanning and
        /// IsPinching in step with the user's touch.
        /// </summary>
        bool IsUnfilteredVehicleVisible { get; set; }

        IMapDelegate Delegate { get; }
        bool IsPanning { get; set; }
        bool IsPinching { get; set; }
        bool IsInteractive { get; set; }

        LatLon Center { get; }
        double Altitude { get; }
        double Tilt { get; }
        double Heading { get; }
		bool IsRendering { get; set; }
        bool IsNightMode { get; set; }
        bool IsSatelliteMode { get; set; }
        bool IsTrafficEnabled { get; set; }

        void Invoke(Action action);

        void CancelAnimation();

        /// <summary>
        /// buffer defaults to 1.2 here and in GetAltitudeAndCenterFor; keep both defaults equal so
        /// the two fits agree.
        /// </summary>
        double GetAltitudeFor(BoundingBox boundingBox, double width, double height,
            double buffer = 1.2);

        /// <summary>
        /// Results come back through out parameters; rotation defaults to 0.
        /// </summary>
        void GetAltitudeAndCenterFor(BoundingBox boundingBox, Rectangle screenRect,
            out double altitude, out LatLon center, double buffer = 1.2, double rotation = 0);

        LatLon GetCenterFor(Point visibleAreaCenter, double altitude, LatLon target, double heading);

        string StylePath { get; set; }

        /// <summary>
        /// Icons are returned as untyped handles; DisposeIcon takes an object of the same kind.
        /// </summary>
        object CreateIcon(string texture, LatLon position, int size, double rotation = 0);

        void DisposeIcon(object icon);

        object CreateBillboardIcon(string texture, LatLon position, double size);

        /// <summary>
        /// A circle site is sized by radiusMeters; a polygon site takes a yard outline instead.
        /// </summary>
        object CreateCircleSite(string textureIconName, LatLon location, System.Collections.Generic.IList<LatLon> gates,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IList<LatLon>> entryPaths,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IList<LatLon>> departurePaths,
            double radiusMeters, bool isCurrentDestination);

        object CreatePolygonSite(string textureIconName, LatLon location,
            System.Collections.Generic.IList<LatLon> gates,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IList<LatLon>> entryPaths,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IList<LatLon>> departurePaths,
            System.Collections.Generic.IList<LatLon> yard, bool isCurrentDestination);

        void UpdateTiltFromDelegate();

        /// <summary>
        /// Converts the screen coordinates to a latlon location.
        /// </summary>
        /// <param name="point">Point of a tap/screen location.</param>
        /// <returns>LatLon representation of the tap</returns>
        LatLon PointToLatLon(Point point);

        /// <summary>
        /// Converts a latlon location to screen coordinates.
        /// </summary>
        /// <param name="latLon">LatLong of a location.</param>
        /// <returns>Point representation of the latlon</returns>
        Point LatLonToPoint(LatLon latLon);

        /// <summary>
        /// Altitude and zoom level are two scales for the same view. GetAltitude converts a zoom
        /// level to an altitude, and GetZoomLevel estimates the reverse.
        /// </summary>
        double GetAltitude(double zoomLevel);

        /// <summary>
        /// Gets the max altitude limit of the map.
        /// </summary>
        /// <returns>The max altitude.</returns>
        double GetMaxAltitude();

        /// <summary>
        /// Gets the minimum altitude of the map.
        /// </summary>
        /// <returns>The min altitude.</returns>
        double GetMinAltitude();

        double GetMaxZoomLevel();

        double GetMinZoomLevel();

        /// <summary>
        /// Returns the zoom level by calculating the altitude of the map
        /// browser.
        /// </summary>
        /// <returns> the estimated zoom level</returns>
        double GetZoomLevel();

        /// <summary>
        /// Zooms the map to the desired zoom level.
        /// </summary>
        /// <param name="zoomLevel">the desired zoom level</param>
        void SetZoomLevel(double zoomLevel);

        /// <summary>
        /// Gets the map bounds for the visible screenview
        /// </summary>
        Rectangle GetBounds();

        /// <summary>
        /// Saves the current map as an image on the disk.
        /// </summary>
        /// <param name="path">The path where the image has to be saved</param>
        void SaveImage(string path);

        void ZoomIn();

        void ZoomOut();

        /// <summary>
        /// These pair with ZoomIn and ZoomOut, so a caller can check a limit before stepping.
        /// </summary>
        bool IsAtMaxZoomLevel();

        bool IsAtMinZoomLevel();

        LatLon ZoomTo(BoundingBox bounds, double tilt, double heading);
    }
}
