/*
 * Geocode search kinds. Each NONUM variant sits three above its base: ZIP 0 becomes 3, CITY 1
 * becomes 4 and STREET 2 becomes 5.
 */
namespace Zennetia.GeoBase
{
	using System.Linq;
  using Zennetia.GeoBase.Internal;
  
    /// <summary>
    /// Generated from /regress/tpoolslib/gentoken.c - don't modify manually.
    /// </summary>
    [Unobfuscated, MakeNativeEnum("geocodetypes.h", "GeocodeSearchType", "")]
    internal enum SEARCH_TYPE
    {
		    ZIP = 0,
		    CITY = 1,
		    STREET = 2,
		    ZIP_NONUM = 3,
		    CITY_NONUM = 4,
		    STREET_NONUM = 5,
		    STATE = 6,
		    REGION = 7,
		    /// <summary>
		    /// Declared after STATE and REGION at 8.
		    /// </summary>
		    ZIP_WITHSUFFIX = 8,
    }
}
