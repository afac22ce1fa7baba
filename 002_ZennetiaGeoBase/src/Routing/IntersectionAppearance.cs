using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// One visit of a route to an intersection: the intersection, the appearance the route came
	/// from and the cost of getting there. A route is read backwards through Route.
	/// </summary>
	[Unobfuscated]
	public class IntersectionAppearance
	{
		/// <summary>Marks an unmanaged_route that is not a native pointer: Route was set here.</summary>
		static readonly IntPtr ManagedRoute = new IntPtr(int.MaxValue);

		internal IRouting routing;
		/// <summary>The native appearance; the router's culling takes it by reference.</summary>
		internal IntPtr ptr;
		/// <summary>The native appearance the route came from, read into Route on first use.</summary>
		internal IntPtr unmanaged_route;
		internal IntersectionAppearance route;
		internal LinkCost _cost;
		Intersection _inter;
		LatLon _location;

		internal IntersectionAppearance()
		{
			LocationIndex = -1;
		}

		public Intersection Inter
		{
			get { return _inter; }
			internal set { _inter = value; }
		}

		public LatLon Location
		{
			get { return _location; }
			internal set { _location = value; }
		}

		/// <summary>The index of the appearance's point in the directions' points; -1 when unknown.</summary>
		public int LocationIndex { get; set; }

		/// <summary>The cost of the route up to here.</summary>
		public LinkCost Cost
		{
			get { return _cost; }
		}

		/// <summary>The appearance the route came from; null at its start.</summary>
		public IntersectionAppearance Route
		{
			get
			{
				if (route == null && unmanaged_route != IntPtr.Zero && unmanaged_route != ManagedRoute && routing != null)
					route = routing.GetIntersectionAppearance(unmanaged_route);
				return route;
			}
			set { route = value; }
		}

		/// <summary>The link the route took to get here; null at its start or where none is known.</summary>
		public Intersection.Link RouteTo
		{
			get
			{
				var from = Route;
				return from == null ? null : from.UnderlyingIntersectionLinkTo(this);
			}
		}

		internal Network RoutingNetwork
		{
			get { return routing == null ? null : routing.RoutingNetwork; }
		}

		/// <summary>The links leaving the underlying intersection.</summary>
		public Intersection.Link[] UnderlyingIntersectionLinks
		{
			get { return _inter == null ? new Intersection.Link[0] : _inter.Links; }
		}

		/// <summary>The link from this appearance's intersection to another's; null when there is none.</summary>
		public Intersection.Link UnderlyingIntersectionLinkTo(IntersectionAppearance other)
		{
			return _inter == null || other == null ? null : _inter.LinkTo(other.Inter);
		}

		public bool isRealIntersection()
		{
			return _inter != null && _inter.isRealIntersection;
		}

		public bool IsEndPoint()
		{
			return _inter != null && _inter.IsEndPoint;
		}

		/// <summary>An appearance of the intersection at the location, of the class that fits the intersection.</summary>
		internal static IntersectionAppearance ConstructIntersectionAppearance(LatLon location, Intersection inter, IRouting routing)
		{
			IntersectionAppearance result;
			if (inter is StopIntersection)
				result = new StopIntersectionAppearance();
			else if (inter is OverlayIntersection)
				result = new OverlayIntersectionAppearance();
			else if (inter is VirtualIntersection)
				result = new VirtualIntersectionAppearance();
			else
				result = new IntersectionAppearance();
			result._location = location;
			result._inter = inter;
			result.routing = routing;
			return result;
		}

		/// <summary>The managed appearance of what the native router reported.</summary>
		internal static IntersectionAppearance ConstructFromUnmanaged(IRouting routing, IntersectionAppearanceUnmanaged unmanaged)
		{
			var inter = routing.GetIntersection(unmanaged.inter);
			var result = ConstructIntersectionAppearance(inter.Location, inter, routing);
			result._cost = unmanaged.cost;
			result.unmanaged_route = unmanaged.route;
			result.ptr = unmanaged.ptr;
			return result;
		}
	}
}
