using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A distance given in radians, read in the main unit of a unit system: kilometres for
	/// Metric, miles for the imperial systems and metres when the system is unknown.
	/// </summary>
	[JSONSerializable]
	public struct DistanceValue
	{
		public DistanceValue(double radians, UnitSystem units)
			: this()
		{
			Units = units;
			Value = MathUtil.DistToUnits(radians, FindPrimaryDistanceUnit(units));
		}

		[Serialize]
		public double Value { get; private set; }

		[Serialize]
		public UnitSystem Units { get; private set; }

		public static DistanceUnit FindPrimaryDistanceUnit(UnitSystem units)
		{
			switch (units)
			{
				case UnitSystem.Metric:
					return DistanceUnit.KILOMETERS;
				case UnitSystem.ImperialFeet:
				case UnitSystem.ImperialYards:
					return DistanceUnit.MILES;
				default:
					return DistanceUnit.METERS;
			}
		}
	}
}
