/*
 * Holds the off-road deviation distance and the speed above which a vehicle counts as moving. The
 * parameterless constructor uses 30 meters and 5 mph, and the one-argument form keeps 5 mph.
 */
namespace Zennetia.Navigation
{
	public class VehiclePositionConfiguration
	{
		private const double _defaultDeviationMeters = 30;
		// The value when the vehicle should be considered moving.
		private const double _defaultMovingThresholdMph = 5;

		public double DeviationMeters { get; private set; }
		public double MovingThresholdMph { get; private set; }

		public VehiclePositionConfiguration()
		{
			this.DeviationMeters = _defaultDeviationMeters;
			this.MovingThresholdMph = _defaultMovingThresholdMph;
		}

		public VehiclePositionConfiguration(double deviationMeters) : this(deviationMeters, _defaultMovingThresholdMph) {}

		public VehiclePositionConfiguration(double deviationMeters, double movingThresholdMph)
		{
			this.DeviationMeters = deviationMeters;
			this.MovingThresholdMph = movingThresholdMph;
		}
	}
}
