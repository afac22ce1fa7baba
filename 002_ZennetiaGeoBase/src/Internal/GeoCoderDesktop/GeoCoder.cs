/*
 * Geocoder option flags, combinable bits with None = 0, and three postcode match outcomes.
 */
#region Using Directives

using System;

#endregion

namespace Zennetia.GeoBase.Internal.GeoCoderDesktop
{
	[Flags]
	enum GCOptions
	{
		None = 0,
		DisallowStreetSearch = 0x01
	}

	enum PostcodeResult
	{
		PrefixMatch,
		WholeMatch,
		NoMatch
	}
}
