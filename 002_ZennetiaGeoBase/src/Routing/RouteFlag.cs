using System;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The attributes of a street link, read from the native flag record of its map file. The
	/// letter-coded attributes keep their map-data letters: DIR_TRAVEL 'B' (both ways), 'F' (from
	/// the first point), 'T' (towards the first point) or 'N' (closed); FERRY_TYPE 'H' (no ferry),
	/// 'B' (boat) or 'R' (rail); DIVIDER '1', '2', 'A' or 'N'; ROUTE_TYPE, LANE_CAT and SPEED_CAT
	/// are digits, ROUTE_TYPE ' ' when none.
	/// </summary>
	[JSONSerializable]
	public class RouteFlag
	{
		/// <summary>
		/// The native flag record, as the map engine lays it out. Bits holds the yes/no attributes
		/// in the order of <see cref="Bit"/>; the letter codes are ASCII bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		[MakeNativeStruct("routeflag_gen.h", "RouteFlagRecord")]
		internal struct Record
		{
			public uint Bits;
			public byte FuncClass;
			public byte DirTravel;
			public byte SpeedCat;
			public byte LaneCat;
			public byte RouteType;
			public byte FerryType;
			public byte Divider;
			public byte Reserved;
			public ushort ImpliedSpeedLimit;
			public ushort Country;
			public int SpeedUnits;
			public int SpeedLimitSource;
		}

		/// <summary>Bit positions within Record.Bits.</summary>
		internal enum Bit
		{
			INTERINTER, MULTIDIGIT, ROUNDABOUT, RAMP, CONTRACC, MANEUVER, EXITNUMBER, BRIDGE, TUNNEL,
			PRIVATE, PAVED, FRONTAGE, AR_AUTO, AR_BUS, AR_CARPOOL, AR_DELIV, AR_EMERVEH, AR_PEDEST,
			AR_TAXIS, AR_TRAFF, AR_TRUCK
		}

		[Serialize] public char DIR_TRAVEL;
		[Serialize] public char FERRY_TYPE;
		[Serialize] public char DIVIDER;
		[Serialize] public char ROUTE_TYPE;
		[Serialize] public char LANE_CAT;
		[Serialize] public char SPEED_CAT;
		[Serialize] public byte FUNC_CLASS;
		[Serialize] public int ImpliedSpeedLimit;
		[Serialize] public SpeedUnit SPEED_UNITS;
		[Serialize] public SpeedLimitSource SpeedLimitSource;
		[Serialize] public int Country;
		[Serialize] public bool INTERINTER;
		[Serialize] public bool MULTIDIGIT;
		[Serialize] public bool ROUNDABOUT;
		[Serialize] public bool RAMP;
		[Serialize] public bool CONTRACC;
		[Serialize] public bool MANEUVER;
		[Serialize] public bool EXITNUMBER;
		[Serialize] public bool BRIDGE;
		[Serialize] public bool TUNNEL;
		[Serialize] public bool PRIVATE;
		[Serialize] public bool PAVED;
		[Serialize] public bool FRONTAGE;
		[Serialize] public bool AR_AUTO;
		[Serialize] public bool AR_BUS;
		[Serialize] public bool AR_CARPOOL;
		[Serialize] public bool AR_DELIV;
		[Serialize] public bool AR_EMERVEH;
		[Serialize] public bool AR_PEDEST;
		[Serialize] public bool AR_TAXIS;
		[Serialize] public bool AR_TRAFF;
		[Serialize] public bool AR_TRUCK;

		/// <summary>The flags as the legacy character record (DirectionFactory sets an empty one).</summary>
		internal char[] cflags;

		/// <summary>For the serializer.</summary>
		public RouteFlag()
		{
		}

		/// <summary>
		/// Reads the record at index recordIndex of the table that records points to; file is the
		/// map file the table belongs to.
		/// </summary>
		internal RouteFlag(int file, IntPtr records, int recordIndex)
			: this(Marshal.PtrToStructure<Record>(records + recordIndex * Marshal.SizeOf<Record>()))
		{
		}

		internal RouteFlag(Record r)
		{
			DIR_TRAVEL = (char)r.DirTravel;
			FERRY_TYPE = (char)r.FerryType;
			DIVIDER = (char)r.Divider;
			ROUTE_TYPE = (char)r.RouteType;
			LANE_CAT = (char)r.LaneCat;
			SPEED_CAT = (char)r.SpeedCat;
			FUNC_CLASS = r.FuncClass;
			ImpliedSpeedLimit = r.ImpliedSpeedLimit;
			SPEED_UNITS = (SpeedUnit)r.SpeedUnits;
			SpeedLimitSource = (SpeedLimitSource)r.SpeedLimitSource;
			Country = r.Country;
			Func<Bit, bool> has = bit => (r.Bits & (1u << (int)bit)) != 0;
			INTERINTER = has(Bit.INTERINTER);
			MULTIDIGIT = has(Bit.MULTIDIGIT);
			ROUNDABOUT = has(Bit.ROUNDABOUT);
			RAMP = has(Bit.RAMP);
			CONTRACC = has(Bit.CONTRACC);
			MANEUVER = has(Bit.MANEUVER);
			EXITNUMBER = has(Bit.EXITNUMBER);
			BRIDGE = has(Bit.BRIDGE);
			TUNNEL = has(Bit.TUNNEL);
			PRIVATE = has(Bit.PRIVATE);
			PAVED = has(Bit.PAVED);
			FRONTAGE = has(Bit.FRONTAGE);
			AR_AUTO = has(Bit.AR_AUTO);
			AR_BUS = has(Bit.AR_BUS);
			AR_CARPOOL = has(Bit.AR_CARPOOL);
			AR_DELIV = has(Bit.AR_DELIV);
			AR_EMERVEH = has(Bit.AR_EMERVEH);
			AR_PEDEST = has(Bit.AR_PEDEST);
			AR_TAXIS = has(Bit.AR_TAXIS);
			AR_TRAFF = has(Bit.AR_TRAFF);
			AR_TRUCK = has(Bit.AR_TRUCK);
		}

		/// <summary>A link some motor vehicle may drive on, and not a ferry.</summary>
		public bool DoesLookLikeRoad
		{
			get
			{
				return FERRY_TYPE == 'H'
					&& (AR_AUTO || AR_BUS || AR_CARPOOL || AR_DELIV || AR_EMERVEH || AR_TAXIS || AR_TRAFF || AR_TRUCK);
			}
		}

		/// <summary>A road that is open in at least one direction.</summary>
		public bool DoesLookLikeTraversableRoad
		{
			get { return DoesLookLikeRoad && DIR_TRAVEL != 'N'; }
		}
	}
}
