/*
 * Holds the serializable settings for one reverse geocode lookup around a location. The public
 * constructor runs the license check and fills defaults, and the two setters convert caller units
 * into the stored units.
 */
using System.Runtime.CompilerServices;
using Zennetia.GeoBase.Database;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	#region ReverseGeoCodeArgs
	[JSONSerializable]
	public class ReverseGeoCodeArgs
	{
		[Serialize]
		public LatLon Location;
		[Serialize]
		public double Speed;
		[Serialize]public bool Global;
		[Serialize]public ReverseGeoCodeMode Mode;

		[Serialize(StartAtVersion = "4.97.0.0"), OptionalMember]
		public double FallbackThresholdMeters;
		[Serialize(StartAtVersion = "4.97.0.0"), OptionalMember]
		public ReverseGeoCodeMode FallbackMode;

		[Serialize]
		public double CrossStreetDist;
		[Serialize]
		public double Heading;
		[Serialize]
		public string[] LastNames;
		[Serialize]
		public double MaxDistance;
		[Serialize]
		public double AlignSearchLimit;
		[Serialize]
		public bool UseRoadWidth;

		/// <summary>
		/// Sets the speed we are traveling at. (Default -1, which means we can't assume our speed.)
		/// </summary>
		public void SetSpeed(double speed, SpeedUnit units)
		{
			// Speed is always stored in miles per hour, whatever unit the caller passes; the -1
			// default stays unless this is called.
			Speed = MathUtil.ConvertUnits(speed, units, SpeedUnit.MilesPerHour);
		}

		public void SetAlignSearchLimit(double limit, DistanceUnit units)
		{
			// Stored in meters, so a limit given in another distance unit is converted first.
			AlignSearchLimit = MathUtil.ConvertUnits(limit, units, DistanceUnit.METERS);
		}

		public ReverseGeoCodeArgs(LatLon location)
		{
			GeoBaseLicense.CheckCanGeoCode();
			Location = location;
			Speed = -1;
			MaxDistance = 1;
			Global = true;
			Mode = ReverseGeoCodeMode.RealLinksOnly;
			FallbackThresholdMeters = 0;
			FallbackMode = ReverseGeoCodeMode.AllLinks;
			CrossStreetDist = GeoCoder.CrossStreetDist;
			Heading = double.MaxValue;
			LastNames = null;
			AlignSearchLimit = 30;
			UseRoadWidth = false;
		}

		/// <summary>
		/// Skips the license check and leaves every field at its type default (zero, false or
		/// null), not the values set above.
		/// </summary>
		internal ReverseGeoCodeArgs() { }
	}

	#endregion
}
