using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>A link of the route a step runs on: its id and the route points it spans.</summary>
    public class NavRouteSectionLink
    {
        public NavRouteSectionLink(int linkId, LatLon start, LatLon end)
        {
            LinkId = linkId;
            Start = start;
            End = end;
        }

        public int LinkId { get; }

        public LatLon Start { get; }

        public LatLon End { get; }
    }
}
