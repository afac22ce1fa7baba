using System;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.NightDetection
{
    /// <summary>
    /// Daytime from the sun's position: the sunrise equation (NOAA's approximation, with the
    /// standard -0.833 degree altitude for refraction and the sun's radius) gives sunrise and
    /// sunset in UTC for a position and date; daytime is between them.
    /// </summary>
    public class DaytimeCalculator : IDaytimeCalculator
    {
        public bool IsDaytime(LatLon position, DateTime timestamp)
        {
            var utc = timestamp.ToUniversalTime();
            var (sunrise, sunset) = SunriseSunset(position.Lat, position.Lon, utc.Date);
            if (sunrise == null) return sunset == null; // polar day: no sunrise and no sunset
            if (sunset == null) return false;              // polar night
            var hour = utc.TimeOfDay.TotalHours;
            // The day may wrap midnight UTC far from Greenwich.
            return sunrise.Value <= sunset.Value
                ? hour >= sunrise.Value && hour < sunset.Value
                : hour >= sunrise.Value || hour < sunset.Value;
        }

        /// <summary>
        /// Sunrise and sunset as hours of the UTC day (0..24). Both null: the sun stays up all
        /// day; sunrise null and sunset 0: it stays down.
        /// </summary>
        public static (double? Sunrise, double? Sunset) SunriseSunset(double lat, double lon, DateTime dateUtc)
        {
            double rad = Math.PI / 180;
            double dayOfYear = dateUtc.DayOfYear;
            double gamma = 2 * Math.PI / 365 * (dayOfYear - 1);
            double equationOfTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma)
                                              - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
            double declination = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma)
                                 - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma)
                                 - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
            double cosHourAngle = Math.Cos(90.833 * rad) / (Math.Cos(lat * rad) * Math.Cos(declination))
                                  - Math.Tan(lat * rad) * Math.Tan(declination);
            if (cosHourAngle < -1) return (null, null);
            if (cosHourAngle > 1) return (null, 0);
            double hourAngle = Math.Acos(cosHourAngle) / rad;
            double sunriseMinutes = 720 - 4 * (lon + hourAngle) - equationOfTime;
            double sunsetMinutes = 720 - 4 * (lon - hourAngle) - equationOfTime;
            return (Wrap(sunriseMinutes / 60), Wrap(sunsetMinutes / 60));
        }

        static double Wrap(double hours) => ((hours % 24) + 24) % 24;
    }
}
