/*
 * Exception with a fixed message reporting that a FastRouteMatrix is busy; callers can catch it as
 * InvalidOperationException.
 */
using System;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    [Serializable]
    internal class FastRouteMatrixIsBusyException : InvalidOperationException
    {
        internal FastRouteMatrixIsBusyException()
            : base("FastRouteMatrix is busy")
        {
        }
    }
}
