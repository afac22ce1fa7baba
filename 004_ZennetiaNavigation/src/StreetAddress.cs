using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation
{
	public class StreetAddress
	{
		/// <summary>
		/// This interval and the 10 m displacement below must both be exceeded. Either one alone
		/// does not trigger a new lookup.
		/// </summary>
		private readonly TimeSpan _minRgcInterval = TimeSpan.FromSeconds(1);

		// Must be greater than 0 to ensure that when the device is stationary that we're not spamming the reverse geocoder.
		private const double _minRgcDisplacementMeters = 10;

		public GeoCodeFull Address { get; private set; }

		private DateTime UpdateTime { get; set; }
		private LatLon Location { get; set; }

		public StreetAddress(VehiclePosition vehiclePosition, GeoCodeFull address)
		{
			this.UpdateTime = vehiclePosition.Position.time;
			this.Location = vehiclePosition.Position.location;
			this.Address = address;
		}

		/// <summary>
		/// True only when more than one second has passed and the vehicle has moved more than 10 m
		/// since the stored position. Equal values do not count.
		/// </summary>
		public bool NeedsUpdate(VehiclePosition vehiclePosition)
		{
			return (vehiclePosition.Position.time - this.UpdateTime > _minRgcInterval) &&
				   (vehiclePosition.Position.location.QuickDistanceTo(this.Location, DistanceUnit.METERS) > _minRgcDisplacementMeters);
		}
	}
}
