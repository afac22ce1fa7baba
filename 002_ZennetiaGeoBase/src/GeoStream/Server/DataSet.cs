using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// A data set a GeoStream server offers (settings.ashx GetAvailableData, GetDefaultDataSet).
	/// </summary>
	[JSONSerializable]
	[Unobfuscated]
	public class DataSet
	{
		[Serialize]
		public string Name;
	}
}
