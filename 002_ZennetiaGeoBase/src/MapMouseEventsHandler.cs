namespace Zennetia.GeoBase
{
	/// <summary>
	/// Receives the mouse events of a map object that IMapMouseHandler.HitTest found.
	/// </summary>
	public class MapMouseEventsHandler
	{
	}
}
