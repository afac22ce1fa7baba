/*
 * Route trace colors, Blue or Green, each with a Description attribute string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Constants
{
    public enum RouteTraceColorType
    {
        [Description("/silverlight/history/blue")]
        Blue,
        [Description("/silverlight/history/green")]
        Green
    }
}
