using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// An appearance of a stop of the route.
	/// </summary>
	[Unobfuscated]
	internal class StopIntersectionAppearance : VirtualIntersectionAppearance
	{
	}
}
