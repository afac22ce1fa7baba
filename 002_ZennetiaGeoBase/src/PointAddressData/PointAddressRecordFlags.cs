namespace Zennetia.GeoBase.PointAddressData
{
	[Zennetia.GeoBase.Internal.Unobfuscated,
	Zennetia.GeoBase.Internal.MakeNativeEnum("PointAddressBinary_gen.h", "PointAddressRecord", "PointAddressRecord_")]
	enum PointAddressRecordFlags
	{
		/// <summary> Bits 0-1 </summary>
		AddressByte		= 0x00,
		/// <summary>
		/// Bits 0 and 1 hold the address encoding: 0 means byte, 1 means ushort, 2 means UTF-8.
		/// Read them with a mask of 0x03, because the higher bits are independent flags.
		/// </summary>
		AddressUshort	= 0x01,
		AddressUtf8		= 0x02,

		/// <summary> This record's arrival point is same as last. Ignore arrival point in the record. </summary>
		ArrivalLinkSame		= 0x04,
		/// <summary> Bit is set iff (display Lat,Lon is NOT given in the record) </summary>
		DispPointDelta		= 0x08,
		/// <summary> This is the last point address record in the streetcode. </summary>
		LastPoint			= 0x10,

		/// <summary> Bit not set if address is left of the display point </summary>
		RightSide			= 0x20,
		/// <summary> Bit not set if address is left of the arrival point. </summary>
		ArrivalRightSide	= 0x40,
	}
}
