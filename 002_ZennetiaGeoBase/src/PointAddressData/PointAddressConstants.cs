namespace Zennetia.GeoBase.PointAddressData
{
	/// <summary>
	/// Both versions are 0 and the values are mirrored in a native header.
	/// </summary>
	[Zennetia.GeoBase.Internal.Unobfuscated,
	Zennetia.GeoBase.Internal.MakeNativeEnum("PointAddressBinary_gen.h", "PointAddress", "PointAddress_")]
	enum PointAddressConstants
	{
		/// <summary> Minor version of current Point Address format </summary>
		MinorVersion = 0,
		/// <summary>	Major version of current Point Address format. </summary>
		MajorVersion = 0,
	}
}
