/*
 * Direction value that keeps only degrees; a radian input is converted once in the constructor and
 * Radians converts back on each read.
 */
using System;
using Zennetia.GeoBase;

namespace Zennetia.Routing
{
    public class Heading
    {
        /// <summary>
        /// The compass member's numeric value is taken directly as the number of degrees.
        /// </summary>
        public Heading(Compass compassDirection)
            : this(Unit.Degrees, (int)compassDirection)
        {

        }

        public Heading(Unit unit, double value)
        {
            switch (unit)
            {
                case Unit.Degrees:
                    Degrees = value;
                    break;
                case Unit.Radians:
                    Degrees = MathUtil.ToDegrees(value);
                    break;
                // Any unit other than Degrees or Radians, such as a value cast from an
                // out-of-range integer, throws ArgumentException naming unit.
                default:
                    throw new ArgumentException("Unsupported units", "unit");
            }
        }

        private Heading() { }

        public double Degrees { get; }
        public double Radians { get { return MathUtil.ToRadians(Degrees); } }


        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            return Equals((Heading)obj);
        }

        public bool Equals(Heading obj)
        {
            if (obj == null)
                return false;
            // Exact double comparison with no tolerance and no normalisation, so 0 and 360 degrees
            // are unequal.
            return Degrees.Equals(obj.Degrees);
        }

        public override int GetHashCode()
        {
            return Degrees.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} degrees", Degrees);
        }

        public enum Unit
        {
            Degrees,
            Radians
        }
    }
}
