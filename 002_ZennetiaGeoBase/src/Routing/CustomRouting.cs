namespace Zennetia.GeoBase.Routing
{
	/// <summary> Sentinel values for custom routing access keys. </summary>
	internal enum CustomRouting : ushort
	{
		/// <summary> This sentinel is guaranteed to mean public streets. </summary>
		PublicRoads = 0,
		/// <summary> This sentinel is guaranteed to mean all streets. </summary>
		AllRoads = 0xff,
	}
}
