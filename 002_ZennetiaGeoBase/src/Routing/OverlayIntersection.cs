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
			throw new NotImplementedException("issue 8");
		}

		/// <summary>True when the intersection description lies on an access path.</summary>
		internal static bool IsPartOfAccessPath(IntersectionDescription description)
		{
			throw new NotImplementedException("issue 8");
		}

		/// <summary>True when the appearance, between these two links, lies on an access path.</summary>
		internal static bool IsPartOfAccessPath(IntersectionAppearance appearance, DirectionLink nextLink, DirectionLink currentLink)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
