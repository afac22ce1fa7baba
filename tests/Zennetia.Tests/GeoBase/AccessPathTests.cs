using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Tests.GeoBase
{
	/// <summary>
	/// An access path from a site south of Main St onto the street, over the test streets'
	/// link ids (101: Main St from node 1 to node 2), and the site route stop that carries it.
	/// </summary>
	public class AccessPathTests
	{
		static readonly LatLon Site = new LatLon(39.9990, -104.9987);
		static readonly LatLon Gate = new LatLon(39.9995, -104.9987);
		static readonly LatLon Node1 = new LatLon(40.0, -105.0);
		static readonly LatLon Node2 = new LatLon(40.0, -104.9974);
		const ulong MainSt = 101, OffStreet = Intersection.Link.OffStreetLinkId;

		/// <summary>Site, gate, then both ends of Main St's first link, from the site outward.</summary>
		static List<PathPoint> SiteToStreet(ulong farEndNextLink)
		{
			// Gate is the only point with both flags false; it is the point left out of the key
			// points below.
			return new List<PathPoint>
			{
				new PathPoint(PathPoint.PointType.Control, Site, false, true),
				new PathPoint(PathPoint.PointType.Control, Gate, false, false),
				new PathPoint(PathPoint.PointType.Control, Node2, true, true, MainSt, OffStreet),
				new PathPoint(PathPoint.PointType.Direction, Node1, true, true, OffStreet, farEndNextLink),
			};
		}

		[Fact]
		public void ASitePathOntoMainStBecomesTheApproachAndDepartureOfItsRouteStop()
		{
			// MainSt as the far end's next link matches the link Node2 is reached by, so the path
			// is accepted.
			var path = new AccessPath(SiteToStreet(MainSt));
			var stop = new SiteRouteStop(Site, 60);
			stop.Approaches.Add(path);
			stop.Departures.Add(path);

			Assert.Equal(new[] { Site, Node2, Node1 }, path.GetOnlyKeyPoints().Select(point => point.Point));
			// As an approach (false) the path runs from the street in to the site; as a departure
			// (true) it runs from the site out.
			Assert.Equal(new[] { Node1, Node2, Gate, Site }, path.PointsInTravelOrder(stop, false).Select(point => point.Point));
			Assert.Equal(new[] { Site, Gate, Node2, Node1 }, path.PointsInTravelOrder(stop, true).Select(point => point.Point));
			// The gate counts as part of the stop, but a point on Main St does not.
			Assert.True(stop.ContainsPoint(Gate));
			Assert.False(stop.ContainsPoint(Node2));

			// The path rebuilt as a request keeps its control points where they are.
			var request = path.GetAPRequestFromExistingControlPoints("site", AccessPathRequest.Type.Approach, Site);
			// Only the Control points come back; Node1 is a Direction point and is dropped.
			Assert.Equal(new[] { Site, Gate, Node2 }, request.GetControlPointsOrderedFromStop().Select(point => point.LatLon));
			Assert.All(request.ControlPoints, point => Assert.Equal(RequestPoint.Snap.Prohibit, point.SnapBehavior));
		}

		[Fact]
		public void PathsWhoseLinksDoNotJoinOrWhosePointsBreakTheRulesAreRefused()
		{
			// A far end leading on to link 102 no longer joins Main St, so the path is refused.
			var mismatch = Assert.Throws<ArgumentException>(() => new AccessPath(SiteToStreet(102)));
			Assert.StartsWith("Not a valid Approach", mismatch.Message);

			var linkOffStreet = SiteToStreet(MainSt);
			// The site point carries link ids, which only the street points have.
			linkOffStreet[0] = new PathPoint(PathPoint.PointType.Control, Site, false, true, MainSt, OffStreet);
			Assert.Contains("Extraneous Previous Link Id", Assert.Throws<ArgumentException>(() => new AccessPath(linkOffStreet)).Message);

			var implicitOffStreet = SiteToStreet(MainSt);
			// An Implicit point at the gate is refused.
			implicitOffStreet[1] = new PathPoint(PathPoint.PointType.Implicit, Gate, false, false);
			Assert.Contains("must be onstreet", Assert.Throws<ArgumentException>(() => new AccessPath(implicitOffStreet)).Message);

			var request = new AccessPathRequest("site", AccessPathRequest.Type.Bidirectional, Site,
				new List<RequestPoint> { new RequestPoint(Site, RequestPoint.Snap.Prohibit, 5), new RequestPoint(Site, RequestPoint.Snap.Allow, 5) });
			// Two site points with different snap behaviors fail the check, and so does the
			// approach split from them.
			Assert.Throws<InvalidOperationException>(() => request.CheckForErrors());
			var approach = request.GetRequest(AccessPathRequest.Type.Approach);
			Assert.Throws<InvalidOperationException>(() => approach.CheckForErrors());
			// The approach gets its own list of control points, so changes to one request don't
			// reach the other.
			Assert.NotSame(request.ControlPoints, approach.ControlPoints);
		}
	}
}
