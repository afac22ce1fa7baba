/*
 * A 64-bit time split into two 32-bit ints, and GPS fix enums whose first, UNKNOWN member is 0 and
 * so the default.
 */
namespace Zennetia.GeoBase.Navigation
{
	internal struct FileTime
	{
		private int dwLowDateTime;
		private int dwHighDateTime;
	}

	internal enum GPS_FIX_TYPE
	{
		GPS_FIX_UNKNOWN,
		GPS_FIX_2D,
		GPS_FIX_3D
	};

	internal enum GPS_FIX_QUALITY
	{
		GPS_FIX_QUALITY_UNKNOWN,
		GPS_FIX_QUALITY_GPS,
		GPS_FIX_QUALITY_DGPS
	};

	internal enum GPS_FIX_SELECTION
	{
		GPS_FIX_SELECTION_UNKNOWN,
		GPS_FIX_SELECTION_AUTO,
		GPS_FIX_SELECTION_MANUAL
	};
}
