/*
 * Wraps a native Dijkstra routing behavior handle, which is created on first read of
 * UnmanagedBehavior and released on Dispose or by the finalizer.
 */
using System;


namespace Zennetia.GeoBase.Routing
{
    internal class RouterBehaviorDijkstra : AbstractRouterBehavior
    {
        internal override IntPtr UnmanagedBehavior
        {
            get
            {
                // A zero handle means not yet created or already released, so a read after Dispose
                // creates a new native behavior.
                if (unmanagedBehavior == IntPtr.Zero)
                {
                    unmanagedBehavior = RoutingInterop.RoutingUnmanagedBehaviorDijkstra();
                }

                return unmanagedBehavior;
            }
        }

        IntPtr unmanagedBehavior = IntPtr.Zero;

        internal RouterBehaviorDijkstra ()
        {
        }

        void Dispose (bool disposing)
        {
            if (unmanagedBehavior != IntPtr.Zero)
            {
                RoutingInterop.RoutingDeleteBehavior(unmanagedBehavior);
                // Zeroing the handle makes a repeated Dispose skip the native delete.
                unmanagedBehavior = IntPtr.Zero;
            }

            GC.SuppressFinalize(this);
        }

        public override void Dispose ()
        {
            Dispose(true);
        }
        ~RouterBehaviorDijkstra ()
        {
            Dispose(false);
        }
    }
}
