/*
 * Pairs any caller object with a distance in radians and converts that distance to a DistanceValue
 * for a chosen unit system.
 */
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable] public class MovementTag
	{
		public MovementTag(object tag, double distanceInRadians)
		{
			_customObject = tag;
			_distanceInRadians = distanceInRadians;
		}

		public double DistanceInRadians { get { return _distanceInRadians; } }

		/// <summary>
		/// Each call builds a new value from the stored radians.
		/// </summary>
		public DistanceValue Distance(UnitSystem units)
		{
			return new DistanceValue(_distanceInRadians, units);
		}

		public object Tag { get { return _customObject; } }

		object _customObject;
		double _distanceInRadians;
	}
}
