/*
 * Reads values from an engine Route and builds route stops. The path-service flag and host name
 * come from properties looked up by name through reflection, with non-public members included.
 */
using System;
using System.Reflection;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Routing.GeoBase.Utility
{
    public static class GeoBaseRouteHelper
    {
        [Obsolete("Can get the value from Route.Strategy.CustomRoutingAccessKeys.")]
        public static string[] GetCustomAccessRoutingKeys(Route gbRoute)
        {
            return gbRoute.CustomRoutingAccessKeys;
        }

        public static bool GetUsePathservice(Route gbRoute)
        {
            // The property is found by name on every call. If it is missing, GetProperty returns
            // null and the call throws. The cast requires the value to be a bool.
            return (bool)typeof(Route).GetProperty("UseContractionHierarchies", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(gbRoute);
        }

        public static string GetPathserviceServerHostName(Route gbRoute)
        {
            // The same lookup as above is used, and the value must be a string or null.
            return (string)typeof(Route).GetProperty("ContractionHierarchyServerHostName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(gbRoute);
        }

        public static Zennetia.GeoBase.RouteStop CreateUncheckedRouteStop(LatLon location)
        {
            return new Zennetia.GeoBase.RouteStop(location);
        }
    }
}
