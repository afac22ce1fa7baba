/*
 * Builds the route leg that leads to or from a route stop. It keeps the stop, lays points from the
 * start location to the end location, and binds the leg to the underlying intersection link,
 * making a placeholder link when none is found.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
    [Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	internal class WayPointLink : DirectionLink
	{
        [Serialize]
        internal RouteStop m_Stop;

	    public WayPointLink() { }

		internal WayPointLink( RouteStop aStop, IntersectionAppearance start, IntersectionAppearance end, AddressEx addr)
			: base( addr, start, end )
		{
			m_Stop = aStop;

			// The base constructor used here sets no points, so the start is seeded before
			// AddPoints appends the end.
			points = new[] { start.Location };
			AddPoints( new[] { end.Location } );

			Intersection.Link link = start.UnderlyingIntersectionLinkTo(end);

			if (link == null)
			{
				// A placeholder link from start to end with ID 1 lets SourceLink register it in
				// the start's routing network.
				link = new Intersection.Link();
				link.RoutingNetwork = start.RoutingNetwork;
				link.Start = start.Location;
				link.End = end.Location;
				link.LinkId = 1;
			}

			this.SourceLink = link;

			if(link != null && link.Flags != null && link.Flags.RAMP && Name.Length == 0)
			{
				this.DetailedStreetName = new StreetNameDetails.SingleStreetNameDetails("Ramp");
			}
		}

        public WayPointLink(RouteStop aStop, IntersectionAppearance startApp, IntersectionAppearance endApp, AddressEx addr, LatLon[] points, Intersection.Link link)
            : base(points, addr, startApp, endApp, link)
        {
            m_Stop = aStop;
        }
	}
}
