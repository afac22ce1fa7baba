using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation
{
	/// <summary>
	/// Wraps a GPS position together with the thresholds used to call it off-road or moving.
	/// </summary>
	public class VehiclePosition
	{
		private double _offRoadThresholdMeters;
		private double _movingThresholdMph;

		// For GPS positions, the max distance from the vehicle to the closest road allowed before it is considered off-road.
		// This value only makes sense for GPS locations. It is the edge of the error radius of a GPS position.

		public Position Position { get; private set; }

		public VehiclePosition(Position position, VehiclePositionConfiguration config)
		{
			this.Position = position;
			_offRoadThresholdMeters = config.DeviationMeters;
			_movingThresholdMph = config.MovingThresholdMph;
		}

		/// <summary>
		/// A null road counts as off-road. Otherwise it is off-road when the road's intersection is
		/// farther than DeviationMeters, 30 m by default.
		/// </summary>
		public bool IsOffRoad(GeoCodeFull nearestRoad)
		{
			return nearestRoad == null ||
				   (nearestRoad.Intersection.DistanceTo(this.Position.location, DistanceUnit.METERS) > _offRoadThresholdMeters);
		}

		/// <summary>
		/// Unknown speed units always mean not moving. The comparison is strict, so exactly 5 mph
		/// counts as stationary with the defaults.
		/// </summary>
		public bool IsMoving()
		{
			return this.Position.units != SpeedUnit.Unknown && 
				MathUtil.ConvertUnits(this.Position.speed, this.Position.units, SpeedUnit.MilesPerHour) > _movingThresholdMph;
		}
	}
}
