using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase {
	/// <summary>
	/// This class encapsulates a GBFS steam as used by GeoBase
	/// </summary>
	interface IGBFSStreamProvider {
		void Seek(uint amount, int from);
		uint Tell();
		void Close();
		uint Read(IntPtr data, uint bytes);

		bool IsValid { get; }
	}

	/// <summary>
	/// This enum is used to select the units for retrieving distances between two lat/lon points
	/// <seealso cref="LatLon.DistanceBetween(LatLon,LatLon,DistanceUnit)"/>
	/// </summary>
	public enum DistanceUnit {
		/// <summary>
		/// Powers of two, so each unit occupies its own bit.
		/// </summary>
		FEET			= 1,
		YARDS			= 2,
		MILES			= 4,
		METERS			= 8,
		KILOMETERS		= 16,
		NAUTICAL_MILES	= 32,
		RADIANS			= 64,
		DEGREES			= 128,
		CENTIMETERS		= 256,
		INCHES			= 512,
		DECAMETERS		= 1024
	}

	/// <summary>
	/// Mirrored into a native header, so order and values must match the native side.
	/// </summary>
	[MakeNativeEnum("daytype.h", "DayType", "DayType")]
	public enum DayType {
		DayOfWeek,
		DayOfMonth
	}

	/// <summary>
	/// 用于区分不同质量单位的枚举。
	/// </summary>
	public enum MassUnit {
		Kilograms = 1,
		Pounds,
		Tonnes,
		ShortTons,
		LongTons,
		Grams
	}

	/// <summary>
	/// 用于表示矩形各边的枚举。
	/// </summary>
	[Flags]
	internal enum BoxSides {
		/// <summary>
		/// All is the OR of the four sides, 1+2+4+8 = 15.
		/// </summary>
		None = 0,
		Top = 1,
		Right = 2,
		Bottom = 4,
		Left = 8,
		All = 15
	}

	public enum BuildPlatform
	{
		Windows = 1,
		WindowsCE = 2,
	}

	public enum LibraryMode
	{
		Local,
		GeoStream
	}

}
