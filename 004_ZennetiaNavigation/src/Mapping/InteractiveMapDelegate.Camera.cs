using System;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Mapping;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// The camera of the interactive map: it follows the vehicle (turning with it, or north up)
    /// until the driver pans, at the tilt and altitude asked for; it holds the route drawn and the
    /// turn arrow, and tells the map's widgets of each change.
    /// </summary>
    public partial class InteractiveMapDelegate : IMapDelegate
    {
        /// <summary>Tilts (radians) above this show the map in perspective.</summary>
        public const double MidTilt = Math.PI / 8;

        const double PerspectiveTilt = Math.PI / 4;

        LatLon _vehicleLocation = LatLon.Empty;
        LatLon _center = LatLon.Empty;
        LatLon _turnArrow = LatLon.Empty;
        bool _isFollowingVehicle = true;
        MapOrientation _orientation = MapOrientation.Vehicle;
        double _rotation;
        RouteChangedEventArgs _route;

        public event Action OnPinched = () => { };
        public event Action OnPinchedEnd = () => { };
        public event Action OnPanned = () => { };
        public event Action<LatLon> OnPanToLocation = location => { };
        public event Action<bool> OnFollowVehicleChange = following => { };
        public event Action<bool> OnHasVehicleChange = hasVehicle => { };
        public event Action<double> OnRotationChange = heading => { };
        public event Action<double> OnTiltChange = tilt => { };
        public event Action OnZoomChange = () => { };

        /// <summary>Held while the camera's handlers are changed.</summary>
        public object Lock { get; } = new object();

        public IMap Map { get; set; }

        public ITrafficManager TrafficManager { get; set; }

        public bool IsInteractive => true;

        public double TargetTilt { get; private set; } = PerspectiveTilt;

        public double TargetAltitude { get; set; } = 500;

        public double CurrentAltitude { get; set; } = 500;

        public bool IsCenterUpdateLocked { get; set; }

        public bool ShouldShowTurnArrow { get; set; } = true;

        public INavMovementEvent CurrentEvent { get; set; }

        public LatLon VehicleLocation => _vehicleLocation;

        public double VehicleHeading { get; private set; }

        public bool HasVehicleLocation => _vehicleLocation.IsValid;

        public bool IsFollowingVehicle => _isFollowingVehicle;

        /// <summary>Where the camera looks: the vehicle while following it, else where the driver panned to.</summary>
        public LatLon CurrentLocation => _isFollowingVehicle && HasVehicleLocation ? _vehicleLocation : _center;

        public MapOrientation Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                OnRotationChange(_orientation == MapOrientation.North ? 0 : VehicleHeading);
            }
        }

        /// <summary>The route drawn: its points become the route path.</summary>
        public RouteChangedEventArgs Route
        {
            get => _route;
            set
            {
                _route = value;
                RoutePath = value == null ? new List<LatLon>() : new List<LatLon>(value.Points);
            }
        }

        public IList<LatLon> RoutePath { get; set; } = new List<LatLon>();

        public IList<LatLon> InferredRoutePath { get; set; } = new List<LatLon>();

        /// <summary>The point of the next turn; the map draws its arrow there (none when empty).</summary>
        public LatLon TurnArrow
        {
            get => _turnArrow;
            set
            {
                if (_turnArrow.Equals(value)) return;
                _turnArrow = value;
                (Map as Views.MapboxMap)?.UpdateTurnArrow(value);
            }
        }

        /// <summary>The vehicle moved (or its heading changed).</summary>
        public void SetVehicle(LatLon location, double heading)
        {
            var had = HasVehicleLocation;
            _vehicleLocation = location;
            VehicleHeading = heading;
            if (had != HasVehicleLocation) OnHasVehicleChange(HasVehicleLocation);
        }

        public void FollowVehicle()
        {
            if (_isFollowingVehicle) return;
            _isFollowingVehicle = true;
            OnFollowVehicleChange(true);
        }

        /// <summary>Shows a place: the camera stops following the vehicle and looks there.</summary>
        public void PanTo(LatLon location)
        {
            _center = location;
            if (_isFollowingVehicle)
            {
                _isFollowingVehicle = false;
                OnFollowVehicleChange(false);
            }
            OnPanToLocation(location);
        }

        public void TiltTo(double tilt)
        {
            TargetTilt = tilt;
            OnTiltChange(tilt);
            Map?.UpdateTiltFromDelegate();
        }

        public void ToggleTilt() => TiltTo(TargetTilt > MidTilt ? 0 : PerspectiveTilt);

        public void ToggleNorthUp() => Orientation = _orientation == MapOrientation.North ? MapOrientation.Vehicle : MapOrientation.North;

        public void ZoomIn()
        {
            Map?.ZoomIn();
            OnZoomChange();
        }

        public void ZoomOut()
        {
            Map?.ZoomOut();
            OnZoomChange();
        }

        public bool IsAtMaxZoomLevel() => Map != null && Map.IsAtMaxZoomLevel();

        public bool IsAtMinZoomLevel() => Map != null && Map.IsAtMinZoomLevel();

        /// <summary>
        /// Each frame: while following, the camera takes the vehicle's place (and heading, unless
        /// north up); it always takes the tilt and altitude asked for.
        /// </summary>
        public void Update(ref LatLon location, ref double altitude, ref double tilt, ref double rotation, double width, double height, Vehicle vehicle)
        {
            if (_isFollowingVehicle && HasVehicleLocation)
            {
                location = _vehicleLocation;
                rotation = _orientation == MapOrientation.North ? 0 : VehicleHeading;
            }
            else
            {
                _center = location;
            }
            altitude = TargetAltitude;
            CurrentAltitude = altitude;
            tilt = TargetTilt;
            if (Math.Abs(MathUtil.HeadingDiff(rotation, _rotation)) > 0.01)
            {
                _rotation = rotation;
                OnRotationChange(rotation);
            }
        }

        /// <summary>The driver panned the map: the camera stops following the vehicle.</summary>
        public void OnPan()
        {
            if (_isFollowingVehicle)
            {
                _isFollowingVehicle = false;
                OnFollowVehicleChange(false);
            }
            OnPanned();
        }

        public void OnPinch() => OnPinched();

        public void OnPinchEnd() => OnPinchedEnd();
    }
}
