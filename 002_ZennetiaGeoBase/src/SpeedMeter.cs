/*
 * Estimates speed from timestamped positions. A reading is taken only when the position has moved
 * more than the update distance from the last accepted fix. Speed is that distance over the
 * elapsed time, stored in kilometres per hour and converted on read.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
    class SpeedMeter
    {
        LatLon location;
        DateTime time;
        double updateDist;
        double speed;
        public SpeedMeter()
        {
            // Default threshold is 30 metres.
            updateDist = 30;
        }

        public SpeedMeter(double anUpdateDist, DistanceUnit distanceUnit)
        {
            SetUpdateDistance(anUpdateDist, distanceUnit);
        }

        public void SetLocation(LatLon aLocation, DateTime aTime)
        {
            // Restarts measurement from this fix with speed reset to zero.
            speed = 0;
            location = aLocation;
            time = aTime;
        }

        public double GetUpdateDistance(DistanceUnit distanceUnit)
        {
            return MathUtil.ConvertUnits(updateDist, DistanceUnit.METERS, distanceUnit);
        }

        public void SetUpdateDistance(double anUpdateDist, DistanceUnit distanceUnit)
        {
            updateDist = MathUtil.ConvertUnits(anUpdateDist, distanceUnit, DistanceUnit.METERS);
        }

        public void Add(LatLon aLocation, DateTime aTime)
        {
            if (!aLocation.IsValid)
            {
                // An invalid fix replaces the anchor and time but leaves speed unchanged.
                location = aLocation;
                time = aTime;
                return;
            }
            var dist = aLocation.DistanceTo(location, DistanceUnit.METERS);
            // Smaller moves change nothing, so slow movement builds up until it crosses the
            // threshold. For example, 40 m in 4 s gives 40 / (4/3600) = 36000 m/h, converted to 36
            // km/h.
            if (dist > updateDist && dist > 0)
            {
                location = aLocation;
                TimeSpan dT = aTime - time;
                time = aTime;
                speed = MathUtil.ConvertUnits(dist / dT.TotalHours, DistanceUnit.METERS, DistanceUnit.KILOMETERS);
            }
        }

        public double Speed(SpeedUnit speedUnit)
        {
            // Passes through radians to reach the requested speed unit.
            return MathUtil.SpeedToUnits(MathUtil.UnitsToRadians(speed, SpeedUnit.KilometersPerHour), speedUnit);
        }
    }
}
