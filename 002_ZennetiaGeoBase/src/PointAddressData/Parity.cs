/*
 * A flags enum where Mixed (0x3) equals Even | Odd, and Unknown sets no bits.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.PointAddressData
{
	[Unobfuscated, Flags, MakeNativeEnum("PointAddressBinary_gen.h", "PointAddressParity", "PointAddress_")]
	enum Parity
	{
		Unknown = 0x0,
		Even    = 0x1,
		Odd     = 0x2,
		Mixed   = 0x3,
	}
}
