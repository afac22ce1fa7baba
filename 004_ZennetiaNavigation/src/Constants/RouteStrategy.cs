/*
 * Routing strategy choices whose Description strings use a different prefix from the type/ ones.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Constants
{
    public enum RouteStrategy
    {
        [Description("/silverlight/routing/fastest")]
        Fastest,
        [Description("/silverlight/routing/shortest")]
        Shortest
    }
}
