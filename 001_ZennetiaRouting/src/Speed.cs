/*
 * Speed value that stores only meters per second and converts to other units on demand through
 * MathUtil.ConvertUnits, passing the unit enum values as integers.
 */
using Zennetia.GeoBase;

namespace Zennetia.Routing
{
    public struct Speed
    {
        /// <summary>
        /// Input in any unit is converted to meters per second at construction; the original unit
        /// is not kept.
        /// </summary>
        public Speed(Unit unit, double value) : this()
        {
            MetersPerSecond = Convert(unit, Unit.MetersPerSecond, value);
        }

        public enum Unit
        {
            /// <summary>
            /// The enum values are passed through unchanged as integer unit codes; Unknown is zero
            /// and has no matching property.
            /// </summary>
            Unknown = 0,
            MetersPerSecond = 0x10008,
            RadiansPerSecond = 0x10040,
            CmPerSecond = 0x10100,
            MilesPerHour = 0x40004,
            KmPerHour = 0x40010,
            Knots = 0x40020
        }

        public double MetersPerSecond { get; private set; }

        /// <summary>
        /// Built once and shared, unlike Distance.Zero and Weight.Zero, which build a new value on
        /// each read.
        /// </summary>
        public static Speed Zero { get; } = new Speed(Unit.MetersPerSecond, 0);

        public double RadiansPerSecond { get { return Convert(Unit.RadiansPerSecond); } }
        public double CentimetersPerSecond { get { return Convert(Unit.CmPerSecond); } }
        public double MilesPerHour { get { return Convert(Unit.MilesPerHour); } }
        public double KilometersPerHour { get { return Convert(Unit.KmPerHour); } }
        public double Knots { get { return Convert(Unit.Knots); } }

        public double Convert(Unit toUnit)
        {
            return Convert(Unit.MetersPerSecond, toUnit, MetersPerSecond);
        }

        static double Convert(Unit fromUnit, Unit toUnit, double value)
        {
            return MathUtil.ConvertUnits(value, (int)fromUnit, (int)toUnit);
        }

        public override string ToString()
        {
            return string.Format("{0} m/s", MetersPerSecond);
        }
    }
}
