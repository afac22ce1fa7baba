namespace Zennetia.GeoBase
{
	/// <summary>
	/// The margin kept around a bounding box that a map zooms to (IMap.ZoomToBoundingBox).
	/// </summary>
	public struct MapBuffer
	{
	}
}
