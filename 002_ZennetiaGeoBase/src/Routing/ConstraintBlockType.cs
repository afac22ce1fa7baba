/*
 * Lists constraint block kinds, each pinned to an explicit hex code from 0x00 to 0x3f, so
 * reordering members never changes a code. The _kg and _cm suffixes name the unit a value uses.
 * The highest code is 63, so every code fits in six bits.
 */
namespace Zennetia.GeoBase.Routing
{
	/// <summary> Enum describing the set of types a constraint block attribute can take. </summary>
	public enum ConstraintBlockType
	{
		None                           = 0x00,
		DateMod                        = 0x01,
		Restricted                     = 0x02,
		MultiLink                      = 0x03,
		KeyAccess                      = 0x04,
		VehicleType                    = 0x05,
		DayMask                        = 0x06,
		/// <summary>
		/// Weight limits occupy 0x07 to 0x0b.
		/// </summary>
		GrossWeight_kg                 = 0x07,
		WeightPerAxle_kg               = 0x08,
		TandemAxleWeight_kg            = 0x09,
		TridemAxleWeight_kg            = 0x0a,
		UnladenWeight_kg               = 0x0b,
		/// <summary>
		/// Length, width and height limits occupy 0x0c to 0x14.
		/// </summary>
		Length_cm                      = 0x0c,
		ExtremeAxleLength_cm           = 0x0d,
		TrailerLength_cm               = 0x0e,
		TractorLength_cm               = 0x0f,
		KingpinToLastAxle_cm           = 0x10,
		KingpinToMiddleOfLastTandem_cm = 0x11,
		KingpinToEnd_cm                = 0x12,
		Width_cm                       = 0x13,
		Height_cm                      = 0x14,
		/// <summary>
		/// Axle, wheel and trailer counts occupy 0x15 to 0x18; later count variants sit at 0x2f,
		/// 0x31 and 0x34.
		/// </summary>
		NumberOfAxles                  = 0x15,
		NumberOfAxlesOnTrailers        = 0x16,
		NumberOfWheels                 = 0x17,
		NumberOfTrailers               = 0x18,
		ATrainConverter                = 0x19,
		BTrainConverter                = 0x1a,
		CTrainConverter                = 0x1b,
		/// <summary>
		/// Hazardous material weights occupy 0x1c to 0x26, then goods categories run 0x27 to 0x2e.
		/// </summary>
		Hazmat_1_kg                    = 0x1c,
		Hazmat_2_kg                    = 0x1d,
		Hazmat_3_kg                    = 0x1e,
		Hazmat_4_kg                    = 0x1f,
		Hazmat_5_kg                    = 0x20,
		Hazmat_6_kg                    = 0x21,
		Hazmat_7_kg                    = 0x22,
		Hazmat_8_kg                    = 0x23,
		Hazmat_9_kg                    = 0x24,
		Hazmat_I_kg                    = 0x25,
		Hazmat_kg                      = 0x26,
		GoodsHarmfulToWater_kg         = 0x27,
		Agriculture_kg                 = 0x28,
		Coal_kg                        = 0x29,
		BuildingMaterial_kg            = 0x2a,
		SanitaryWaste_kg               = 0x2b,
		SandOrGravel_kg                = 0x2c,
		Commodity_kg                   = 0x2d,
		NaturalResource_kg             = 0x2e,
		NumberOfAxlesUpTo              = 0x2f,
		PreferredRoute                 = 0x30,
		NumberOfAxlesOnTrailersGTE     = 0x31,
		TrailerLengthLTE_cm            = 0x32,
		CustomRoutingAccessKey         = 0x33,
		NumberOfTrailersMax            = 0x34,
		KeepOutArea                    = 0x35,
		/// <summary>
		/// Calendar kinds run 0x36 to 0x3f; each start code with a matching End member is directly
		/// followed by it, e.g. DateRange 0x3e and DateRangeEnd 0x3f.
		/// </summary>
		DayOfMonth                     = 0x36,
		DayOfWeekOfMonth               = 0x37,
		MonthOfYear                    = 0x38,
		DayOfWeekOfYear                = 0x39,
		DayOfWeekOfYearEnd             = 0x3a,
		WeekOfMonth                    = 0x3b,
		DayOfMonthOfYear               = 0x3c,
		DayOfMonthOfYearEnd            = 0x3d,
		DateRange                      = 0x3e,
		DateRangeEnd                   = 0x3f,
	}
}
