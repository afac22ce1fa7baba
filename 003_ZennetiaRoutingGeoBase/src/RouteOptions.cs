/*
 * Holds the path-service URL and flags for fallback and detours. The values can be set only
 * through a constructor. The internal parameterless constructor leaves the URL null and both flags
 * false.
 */
namespace Zennetia.Routing.GeoBase
{
    public class RouteOptions
    {
        public RouteOptions(string pathServiceUrl, bool allowPathServiceFallback, bool allowPathServiceDetours)
        {
            PathServiceUrl = pathServiceUrl;
            AllowPathServiceFallback = allowPathServiceFallback;
            AllowPathServiceDetours = allowPathServiceDetours;
        }

        internal RouteOptions()
        {
        }

        public string PathServiceUrl { get; private set; }
        public bool AllowPathServiceFallback { get; private set; }
        public bool AllowPathServiceDetours { get; private set; }
    }
}
