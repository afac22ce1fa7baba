/*
 * Turns a distance in radians into a display string for the chosen unit system. Imperial formats
 * use miles or fractions of a mile when the distance is at least 0.2 mi, and otherwise fall back
 * to rounded feet or yards. Metric uses kilometres above 1000 m and tens of metres below that.
 */
using System;
using System.Linq;
using System.Resources;

namespace Zennetia.GeoBase.Navigation
{
    public class DistanceFormatter
    {
        public static string Format(double radians, UnitSystem system)
        {
            switch (system)
            {
                case UnitSystem.ImperialFeet:
                    return FormatImperialFeet(radians);

                case UnitSystem.ImperialYards:
                    return FormatImperialYards(radians);

                case UnitSystem.Metric:
                    return FormatMetric(radians);

                default:
                    // An unknown unit system gives an empty string.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Keeps about two or three leading digits. For example, 47 floors to 47 with length 2, is
        /// divided by 10 to 4.7, rounds to 5, and becomes 50; 456 becomes 45.6, then 46, then 460.
        /// </summary>
        static string FormatNumber(double n)
        {
            // Values whose magnitude is below 10 are only rounded to a whole number.
            if (n < 10 && n > -10)
                return Math.Round(n).ToString();

            // 1823 -> 182.3 -> 1820 | 12346 -> 123.46 -> 12300
            n = Math.Floor(n);
            string numberStr = n.ToString();

            if (numberStr.Length > 3)
                n = n / Math.Pow(10, numberStr.Length - 3);
            else
                n = n / Math.Pow(10, Math.Max(numberStr.Length - 2, 1));

            n = Math.Round(n);

            if (numberStr.Length > 3)
                n = n * Math.Pow(10, numberStr.Length - 3);
            else
                n = n * Math.Pow(10, Math.Max(numberStr.Length - 2, 1));

            return n.ToString();
        }

        static string FormatMetric(double r)
        {
            double u = MathUtil.ConvertUnits(r, DistanceUnit.RADIANS, DistanceUnit.METERS);

            // 1500 m gives "1.5km"; exactly 1000 m stays in metres as "1000m".
            if (u > 1000)
                return string.Format("{0:0.0}km", u / 1000);
            else
                return string.Format("{0:0}m", (int)(u / 10) * 10);
        }

        static string FormatImperialMiles(double r)
        {
            double u = MathUtil.ConvertUnits(r, DistanceUnit.RADIANS, DistanceUnit.MILES);
            if (u >= 0.95)			return string.Format("{0:0} mi", GetRoundedMiles(u));
            else if (u >= 0.7)		return "3/4 mi";
            else if (u >= 0.45)		return "1/2 mi";
            else if (u >= 0.2)		return "1/4 mi";
            // Null below 0.2 mi tells the feet and yards formatters to use their own units
            // instead.
            return null;
        }

        static string FormatImperialFeet(double radians)
        {
            string s = FormatImperialMiles(radians);

            if (s != null)
                return s;

            double u = MathUtil.ConvertUnits(radians, DistanceUnit.RADIANS, DistanceUnit.FEET);

            return FormatNumber(u) + " ft";
        }

        static string FormatImperialYards(double radians)
        {
            string s = FormatImperialMiles(radians);
            if (s != null)
                return s;

            double yards = MathUtil.ConvertUnits(radians, DistanceUnit.RADIANS, DistanceUnit.YARDS);

            return FormatNumber(yards) + " yd";
        }

        private static double GetRoundedMiles(double miles)
        {
            // Large distances are rounded to two significant figures
            if (miles >= 100)
            {
                // At 100 miles and above, rounding goes to MathUtil with two significant figures.
                return MathUtil.RoundToSignificantFigures(miles, 2);
            }
            // Miles between 50 - 100 have an increment of 10
            else if (miles >= 50)
            {
                return MathUtil.RoundToIncrement(miles, 10);
            }
            // miles between 20 - 50 have an increment of 5
            else if (miles >= 20)
            {
                return MathUtil.RoundToIncrement(miles, 5);
            }

            // Below 20 miles, rounds to the nearest whole mile; 0.95 gives 1.
            return Math.Round(miles);
        }
    }
}
