/*
 * Holds one immutable position sample: location, heading, speed in whole km/h, and on-route and
 * on-road flags. It is built either from explicit values or from a navigator status event. The
 * event constructor rejects a missing vehicle status, always sets IsOnRoute to true, and derives
 * IsOnRoad from the off-road flag.
 */
using System;
using System.Reactive.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.Guidance;
using UnitsNet;

namespace Zennetia.Navigation.RouteReporting
{
    /// <summary>
    /// Represents the data reported by <see cref="ILocationMonitor"/>.
    /// </summary>
    public class LocationMonitorData
    {
        public LatLon Location { get; private set; }
        public uint Heading { get; private set; }
        public uint SpeedKmh { get; private set; }
        public bool IsOnRoute { get; private set; }
        public bool IsOnRoad { get; private set; }

        public LocationMonitorData(LatLon location, uint heading, uint speedKmh, bool isOnRoute, bool isOnRoad)
        {
            Location = location;
            Heading = heading;
            SpeedKmh = speedKmh;
            IsOnRoute = isOnRoute;
            IsOnRoad = isOnRoad;
        }

        public LocationMonitorData(NavigatorStatusEventArgs status)
        {
            var vehicleStatus = status?.VehicleStatus;
            // This covers both a null status and a status without a vehicle status, and both throw
            // ArgumentException.
            if (vehicleStatus == null)
            {
                throw new ArgumentException("Vehicle status cannot be null.", nameof(status));
            }

            Location = vehicleStatus.Location;
            Heading = (uint) vehicleStatus.Heading;
            SpeedKmh = ConvertSpeedToKmh(vehicleStatus.VehicleSpeed, vehicleStatus.VehicleSpeedUnit);
            IsOnRoute = true;
            IsOnRoad = !vehicleStatus.IsOffRoad;
        }

        private uint ConvertSpeedToKmh(double rawValue, SpeedUnit inputUnit)
        {
            // The converted speed is truncated toward zero by the uint cast; for example, 10.9
            // km/h becomes 10.
            return (uint)MathUtil.ConvertUnits(rawValue, inputUnit, SpeedUnit.KilometersPerHour);
        }
    }
}
