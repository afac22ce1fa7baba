/*
 * Two data types: a location with an optional heading and a speed held in nautical-mile units, and
 * an address subclass filled from a marshalled native address.
 */
using System;

using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    [Obsolete]
    public class Vector
    {
        double _heading;

        public LatLon Location;

        /// <summary>
        /// Held in nautical-mile units; GetSpeed and SetSpeed convert to and from the caller's
        /// unit.
        /// </summary>
        double knots;

        public double GetSpeed(DistanceUnit units)
        {
            return MathUtil.ConvertUnits(knots, DistanceUnit.NAUTICAL_MILES, units);
        }

        public void SetSpeed(double speed, DistanceUnit units)
        {
            knots = MathUtil.ConvertUnits(speed, units, DistanceUnit.NAUTICAL_MILES);
        }

        public Vector(LatLon location)
        {
            Location = new LatLon(location);
            Heading = -1;
        }

        public Vector(LatLon location, double heading)
        {
            Location = new LatLon(location);
            Heading = heading;
        }

        /// <summary>
        /// Any negative heading is stored as -1, meaning no heading.
        /// </summary>
        public bool HasHeading { get { return _heading >= 0; } }
        public double Heading
        {
            get
            {
                return _heading;
            }
            set
            {
                if (value < 0)
                {
                    _heading = -1;
                }
                else
                {
                    // Wraps into the 0–360 range: 370 becomes 10 and 360 becomes 0, keeping any
                    // fraction.
                    _heading = value % 360;
                }
            }
        }
    }

    [JSONSerializable]
    public class VenezuelaAddress : Address
    {
        [Serialize]
        public string Building;

        internal VenezuelaAddress(GBMarshalHelper.gb_address gba)
            : base(gba)
        {
            // Building is filled from the native post_code field.
            Building = StringUtil.GBStringToString(gba.post_code);
        }

        /// <summary>
        /// Leaves Building null.
        /// </summary>
        public VenezuelaAddress()
        {
        }
    }
}
