using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// An appearance of a point on a link (a virtual intersection).
	/// </summary>
	[Unobfuscated]
	internal class VirtualIntersectionAppearance : IntersectionAppearance
	{
	}
}
