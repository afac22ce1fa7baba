/*
 * Carries settable data for marked-location feedback: map information, route, job and site
 * identifiers, and a navigating flag.
 */
namespace Zennetia.Navigation.Feedback
{
    public interface IMarkLocationInfo
    {
        IMapInformation MapInformation { get; set; }

        RouteInfo RouteInfo { get; set; }

        string JobID { get; set; }

        ulong SiteID { get; set; }

        bool isNavigating { get; set; }
    }
}
