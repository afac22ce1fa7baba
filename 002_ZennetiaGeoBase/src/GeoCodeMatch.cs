using Zennetia.GeoBase;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// 用于指示地理编码匹配级别的枚举。
	/// </summary>
	public enum GeoCodeMatch
	{
		/// <summary>
		/// Ordinal values are implicit; inserting a member renumbers all after it.
		/// </summary>
		MATCH_STREET,			// Forward
		MATCH_CITY,				// Forward
		MATCH_STATE,			// Forward
		MATCH_STATE_ALONE,		// Forward
		MATCH_ZIP,				// Forward
		MATCH_SUBURB,			// Forward
		MATCH_REGION,			// Forward
		MATCH_FULL_POSTCODE,	// Forward
		MATCH_POINT_ADDRESS,	// Forward
	}
}
