using System;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The router behaviour that asks a contraction-hierarchy path service (through the route's
	/// delegate) for the path between two points.
	/// </summary>
	internal class RouterBehaviorContractionHierarchy : AbstractRouterBehavior
	{
		/// <summary>Held so that the delegate outlives the native pointer to it.</summary>
		readonly ContractionHierarchyRoute.ContractionHierarchyRouteDelegate _getPath;

		IntPtr unmanagedBehavior = IntPtr.Zero;

		internal RouterBehaviorContractionHierarchy(ContractionHierarchyRoute.ContractionHierarchyRouteDelegate getPath)
		{
			_getPath = getPath;
		}

		internal override IntPtr UnmanagedBehavior
		{
			get
			{
				// The native object is created on first read, not in the constructor.
				if (unmanagedBehavior == IntPtr.Zero)
					unmanagedBehavior = RoutingInterop.RoutingUnmanagedBehaviorContractionHierarchy(_getPath);
				return unmanagedBehavior;
			}
		}

		void Dispose(bool disposing)
		{
			if (unmanagedBehavior != IntPtr.Zero)
			{
				RoutingInterop.RoutingDeleteBehavior(unmanagedBehavior);
				unmanagedBehavior = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		public override void Dispose()
		{
			Dispose(true);
		}

		~RouterBehaviorContractionHierarchy()
		{
			Dispose(false);
		}
	}
}
