namespace Zennetia.GeoBase
{
    using System;
    using System.Collections.Generic;

	/// <summary>
	/// The parameter slots every style has; the MDL compiler numbers a style's own parameters
	/// after them. Kept apart from the rest of MapStyle, which waits for the map API, so the
	/// compiler builds on its own.
	/// </summary>
	public partial class MapStyle
	{
		/// <summary>
		/// Index positions match the reserved parameter slots, so this order must not change.
		/// </summary>
		internal static readonly List<String> DefaultParams = new List<string> {
            "****UNUSEDSLOT*****",
            "%SCALE",
            "%QUALITY",
            "%CENTER_LAT",
            "%CENTER_LON",
            "%HAVE_GLOBAL",
            "%PLATFORM",
            "%ZOOM",
            "%PSMEQ"
        };
	}
}
