using System;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
namespace Zennetia.GeoBase.Normalization
{
	/// <summary>
	/// Address layout flags that combine bitwise. Unknown (0) means no flag is set.
	/// </summary>
	[Unobfuscated, Flags]
	enum AddressFormatFlags
	{
		/// <summary>Format not explicitly specified</summary>
		Unknown = 0,

		/// <summary>"600 George St"</summary>
		StreetNumFirst = 1,
		/// <summary>"George St & 600"</summary>
		StreetNumLast = 2,

		/// <summary>"600, George St"</summary>
		AllowStreetNumberComma = 4,
		/// <summary>"George St, Clarksville, 600"</summary>
		AllowPostcodeBeforeRegions = 8,
		/// <summary>"600 George St, Nashville" OR "George St, Clarksville, 600"</summary>
		ReversedFormat = 16,
		/// <summary>Street names that begin with their number ("5 de Mayo")</summary>
		NumberPathFirst = 32,
		/// <summary>Street names that end with their number ("Calle 5")</summary>
		NumberPathLast = 64,
	}
}
