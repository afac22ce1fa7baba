using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// An appearance of a point where an access path meets the streets.
	/// </summary>
	[Unobfuscated]
	internal class OverlayIntersectionAppearance : IntersectionAppearance
	{
	}
}
