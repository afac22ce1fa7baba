/*
 * Speed units with explicit, non-sequential values, where Unknown is 0 and the default.
 */
using Zennetia.GeoBase.Internal;
using System.Linq;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Generated from SpeedUnit_gen.h - don't modify manually.
    /// </summary>
    [MakeNativeEnum("SpeedUnit_gen.h", "SpeedUnit", "SpeedUnit")]
	  public enum SpeedUnit
    {
		    Unknown = 0,
		    /// <summary>
		    /// These values must stay exactly as written, because they are not ordinal positions.
		    /// </summary>
		    RadiansPerSecond = 65600,
		    MetersPerSecond = 65544,
		    KilometersPerHour = 262160,
		    MilesPerHour = 262148,
		    Knots = 262176,
		    CentimetersPerSecond = 65792,
    }
}
