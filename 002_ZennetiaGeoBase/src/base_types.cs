using System;
using Zennetia.GeoBase.Internal;
using GB = Zennetia.GeoBase;
namespace Zennetia.GeoBase
{
	/// <summary>
	/// Mirrored into the native log set header; bit positions must match.
	/// </summary>
	[MakeNativeEnum("logset_gen.h", "LogSet", "Log")]
	[Flags]
	internal enum DebugLogSet
	{
		None = 0,
		/** Logset for logging small things. */
		Other = 1 << 0,
		/** Logset for things that effect a geocode. */
		GeoCoder = 1 << 1,
		/** Logset for information pertaining to memory usage or problems. */
		MemoryUsage = 1 << 2,
		/** Logset for performance metrics */
		Metrics = 1 << 3,
		/** Logset for low level test counter statistics. */
		Counter = 1 << 4,
		/** Logset for information about routing. */
		Route = 1 << 5,
		/** Logset for renderer details */
		Renderers = 1 << 6,
		/** Logset for allocator details */
		Allocators = 1 << 7,
		/** Logset for stream details. */
		GeoStream = 1 << 8,
		/** Logset for transaction system details. */
		Transactional = 1 << 9,
		/** Logset for navigation details */
		Navigation = 1 << 10,
		/** Logset for mapping details */
		Mapping = 1 << 11,

		/// <summary>
		/// AllCommon sets the low sixteen bits, covering every common log set but none of the
		/// detailed ones at bit 16 and above.
		/// </summary>
		AllCommon = 0xFFFF,

		/** Logset for detailed routes. */
		RouteDetail = 1 << 16,
		/** Logset for confidence related output. */
		Confidence = 1 << 17,
		/** Logset for extensive stream debugging. */
		GeoStreamDebug = 1 << 18,
		/** Logset for projection information. */
		Projection = 1 << 19,
		/** Logset for turn-by-turn directions data. */
		Directions = 1 << 20,
		/** Logset for detailed geocoder output. */
		GeoCoderDetail= 1 << 21,
		/** Logset for the Repository system */
		Repository = 1 << 22,
		/** Logset for the C++ - C# interop layer */
		Interop = 1 << 28,
		/** Logset for the link classifier */
		LinkClassifier = 1 << 29,

		/// <summary>
		/// Interop - 1 sets bits 0 through 27, so it excludes Interop and LinkClassifier.
		/// </summary>
		AllInsane = Interop - 1
	}

	internal enum EventAssigned {
		EventHasHandler = 0, EventDoesNotHaveHandler = 1
	}

	[DeclareNativeType("DebugCb")]
	internal delegate int DebugCallback(int pc, int[] para, int[] heap, int lineno);

	internal enum GeocoderType {
		ForwardGeocoder,
		DrilldownGeocoder
	}

	/// <summary>
	/// Packed to one byte to match the native record layout exactly; 16 bytes in total.
	/// </summary>
	[MakeNativeStruct("majorStreet_gen.h", "major_street", pack=1)]
	internal struct MajorStreet {
		public ushort flags;
		public ushort country;
		public uint map_name_offs;
		public uint hwy_name_offs;
		public uint num_points;
	}

	/// <summary>
	/// 链接的附加数据。
	/// </summary>
	[JSONSerializable]
	[MakeNativeStruct("linkExtraData.h", "LinkExtraData")]
	public struct LinkExtraData { [Serialize]public GB.TrafficSignalLocation TrafficSignal;}

	[Obsolete("GBThread does not support non-background threads")]
	public enum BackgroundThread {
		/// <summary>
		/// The only value is zero, the default.
		/// </summary>
		True = 0
	}
}
