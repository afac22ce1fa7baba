/*
 * Holds a single file-level flag, SizeUnder2Gb, with value 1.
 */
namespace Zennetia.GeoBase.PointAddressData
{
	[Zennetia.GeoBase.Internal.Unobfuscated,
	Zennetia.GeoBase.Internal.MakeNativeEnum("PointAddressBinary_gen.h", "PointAddressFile", "PointAddressFile_")]
	enum PointAddressFileFlags
	{
		SizeUnder2Gb = 1,
	}
}
