using Zennetia.GeoBase;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Line types used by line filters.
	/// </summary>
	public enum LineType
	{
		/// <summary>
		/// Values are fixed numbers used by line filters; keep them stable.
		/// </summary>
		RailwayTunnel = 0,// 铁路隧道
		Railway = 1,// 铁路
		River = 2,// 河
		Canal = 3,// 运河
		County = 4,// 乡
		State = 5,// 州
		Country = 6// 国家
	}

}
