/*
 * Immutable length value that stores only meters; every other unit is computed on request by
 * converting from meters through MathUtil.ConvertUnits. The constructor converts any input unit to
 * meters once, and the + and - operators work in meters and return a new Distance.
 */
using System;
using Zennetia.GeoBase;

namespace Zennetia.Routing
{
    public struct Distance
    {
        /// <summary>
        /// For example, new Distance(Unit.Kilometers, 2) keeps Meters equal to whatever
        /// ConvertUnits returns for 2 kilometers; the input unit itself is not kept.
        /// </summary>
        public Distance(Unit unit, double value) : this()
        {
            Meters = Convert(unit, Unit.Meters, value);
        }

        public double Meters { get; private set; }
        public double Feet { get { return Convert(Unit.Meters, Unit.Feet, Meters); } }
        public double Yards { get { return Convert(Unit.Meters, Unit.Yards, Meters); } }
        public double Miles { get { return Convert(Unit.Meters, Unit.Miles, Meters); } }
        public double Kilometers { get { return Convert(Unit.Meters, Unit.Kilometers, Meters); } }
        public double NauticalMiles { get { return Convert(Unit.Meters, Unit.NauticalMiles, Meters); } }
        public double Radians { get { return Convert(Unit.Meters, Unit.Radians, Meters); } }
        public double Degrees { get { return Convert(Unit.Meters, Unit.Degrees, Meters); } }
        public double Centimeters { get { return Convert(Unit.Meters, Unit.Centimeters, Meters); } }
        public double Inches { get { return Convert(Unit.Meters, Unit.Inches, Meters); } }
        public double Decameters { get { return Convert(Unit.Meters, Unit.Decameters, Meters); } }

        public double Convert(Unit toUnit)
        {
            return Convert(Unit.Meters, toUnit, Meters);
        }


        public static Distance Zero { get { return new Distance(Unit.Meters, 0); } }

        static double Convert(Unit fromUnit, Unit toUnit, double value)
        {
            return MathUtil.ConvertUnits(value, fromUnit, toUnit);
        }

        /// <summary>
        /// Always reports meters, whatever unit was used to build the value.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}m", Meters);
        }

        /// <summary>
        /// No lower bound is applied, so subtracting a longer distance yields a negative Meters
        /// value.
        /// </summary>
        public static Distance operator -(Distance a, Distance b)
        {
            return new Distance(Unit.Meters, a.Meters - b.Meters);
        }

        public static Distance operator +(Distance a, Distance b)
        {
            return new Distance(Unit.Meters, a.Meters + b.Meters);
        }

        /// <summary>
        /// Members have distinct single-bit values and are passed as-is to MathUtil.ConvertUnits as
        /// the from and to unit.
        /// </summary>
        public enum Unit
        {
            Feet = 1,
            Yards = 2,
            Miles = 4,
            Meters = 8,
            Kilometers = 16,
            NauticalMiles = 32,
            Radians = 64,
            Degrees = 128,
            Centimeters = 256,
            Inches = 512,
            Decameters = 1024
        }
    }
}
