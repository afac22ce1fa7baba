using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A point where an access path (an off-street path to a stop) meets the street network.
	/// </summary>
	[Unobfuscated]
	internal class OverlayIntersection : VirtualIntersection
	{
		internal OverlayIntersection()
		{
		}

		/// <summary>The intersection the access path goes on to from here.</summary>
		public Intersection GetNextInter()
		{
			// The access path is the off-street link; failing that, the only link there is.
			Intersection next = null;
			foreach (var link in Links)
			{
				if (link.IsOffStreet)
					return link.Other;
				next = next ?? link.Other;
			}
			return next;
		}

		/// <summary>True when the intersection description lies on an access path.</summary>
		internal static bool IsPartOfAccessPath(IntersectionDescription description)
		{
			return IsPartOfAccessPath(description.IntersectionAppearance, description.outbound, description.inbound);
		}

		/// <summary>True when the appearance, between these two links, lies on an access path.</summary>
		internal static bool IsPartOfAccessPath(IntersectionAppearance appearance, DirectionLink nextLink, DirectionLink currentLink)
		{
			if (appearance == null || !(appearance.Inter is OverlayIntersection))
				return false;
			// An overlay joins an access path to the street: the movement is on the path when it
			// takes or leaves an off-street link there.
			return (nextLink != null && nextLink.OffStreet) || (currentLink != null && currentLink.OffStreet)
				|| appearance is OverlayIntersectionAppearance;
		}
	}
}
