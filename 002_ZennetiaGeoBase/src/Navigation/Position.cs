using System;

namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// One GPS fix. A struct of plain fields, so a copy can be changed (for example extrapolated)
	/// without touching the fix it came from.
	/// </summary>
	public struct Position
	{
		public LatLon location;
		/// <summary>Speed in <see cref="units"/>.</summary>
		public double speed;
		public SpeedUnit units;
		/// <summary>Degrees clockwise from north; a value outside 0..360 (or NaN) means none.</summary>
		public double heading;
		public DateTime time;
		public GpsQuality quality;
		/// <summary>Radius of the likely error in metres; 0 when the receiver gives none.</summary>
		public double HorizontalAccuracy;
		/// <summary>Environment.TickCount when the fix was taken.</summary>
		public int TickCount;

		/// <summary>The fix's number from its source; it rises with every update.</summary>
		public int PositionNumber;

		/// <summary>A fix numbered by its source.</summary>
		public Position(int index)
			: this()
		{
			PositionNumber = index;
		}

		/// <summary>True when the fix has a valid location.</summary>
		public bool HasFix
		{
			get { return location.IsValid; }
		}

		/// <summary>A fix with a location whose quality, where it states a mode, is not FixNone.</summary>
		public bool IsGoodFix
		{
			get
			{
				return HasFix && ((quality.indicators & GpsQualityIndicators.Mode) == 0 || quality.Mode != GpsFixType.FixNone);
			}
		}

		/// <summary>The largest heading that is a real direction; larger values mean none is known.</summary>
		public const double MaxValidHeading = 360;

		public bool HasValidHeading
		{
			get { return heading >= 0 && heading <= MaxValidHeading; }
		}
	}
}
