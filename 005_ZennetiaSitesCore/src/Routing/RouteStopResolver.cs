/*
 * Builds a SiteRouteStop for a site and attaches its approach and departure access paths to it.
 * ResolveRouteStop first picks the stop's shape. Then, for each direction, ResolvePaths gathers
 * the site's matching paths, CorrectIfNeeded may add the site position as an end point, and
 * IdentifyValidAccessPaths splits the converted paths by whether an end touches the site position.
 * Valid paths go onto the stop. If any path in either direction is invalid, the finished stop is
 * thrown inside an InvalidAccessPathForRouteStopException together with the invalid lists.
 */
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.GeoBase.InternalAPI.Routing.AccessPath;
using Zennetia.Sites.Core.Models;
using AccessPath = Zennetia.GeoBase.InternalAPI.Routing.AccessPath.AccessPath;

namespace Zennetia.Sites.Core.Routing
{
	internal class RouteStopResolver : IRouteStopResolver
	{
		/// <summary>
		/// Distance in meters below which a path end that is near the site, but not on it, gets
		/// pulled onto the site position by CorrectIfNeeded; a distance of exactly 300 does not
		/// qualify.
		/// </summary>
		private const int ACCESS_PATH_CORRECTION_THRESHOLD_METERS = 300;

		public RouteStopResolver()
		{
		}

		public SiteRouteStop ResolveRouteStop(ISite site, ISite[] otherSites = null)
		{
			// A Polygon shape uses the site's yard; any other or missing shape gives a circle at
			// the position, with radius 0 when RadiusMeters is null.
			SiteRouteStop routeStop =
				site.ShapeType.GetValueOrDefault() != YardShape.Polygon || !site.ShapeType.HasValue
					? new SiteRouteStop(site.Position, (site.RadiusMeters.HasValue ? site.RadiusMeters.Value : 0))
					: new SiteRouteStop(site.Position, site.Yard);
			// Each direction is resolved and split on its own, so an approach and a departure
			// taken from the same source path are checked independently.
			var approachPaths = IdentifyValidAccessPaths(ResolvePaths(site, AccessPathDirection.Approach), site);
			var departurePaths = IdentifyValidAccessPaths(ResolvePaths(site, AccessPathDirection.Departure), site);

			
			routeStop.Approaches = approachPaths.ValidAccessPaths;
			routeStop.Departures = departurePaths.ValidAccessPaths;
			routeStop.Description = site.Name;

			// The stop is fully populated before this check, so a caller that catches the
			// exception can still take the stop and its valid paths from it.
			if (approachPaths.InvalidAccessPaths.Count > 0 || departurePaths.InvalidAccessPaths.Count > 0)
			{
				const string exceptionMessage =
					"Site contained AccessPaths that are not valid for the SiteRouteStop. See exception to get the Stop or Invalid AccessPaths.";
				var exception = new InvalidAccessPathForRouteStopException(exceptionMessage, null, routeStop,
					approachPaths.InvalidAccessPaths, departurePaths.InvalidAccessPaths);
				throw exception;
			}
			return routeStop;
		}

		/// <summary>
		/// Partitions the paths in input order, and each path lands in exactly one of the two
		/// lists.
		/// </summary>
		private ValidAndInvalidAccessPaths IdentifyValidAccessPaths(List<AccessPath> pathsToCheck, ISiteData site)
		{
			var validAccessPaths = new List<AccessPath>();
			var invalidAccessPaths = new List<AccessPath>();

			foreach (var path in pathsToCheck)
			{
				if (IsGBAccessPathValid(path, site))
				{
					validAccessPaths.Add(path);
				}
				else
				{
					invalidAccessPaths.Add(path);
				}
			}

			return new ValidAndInvalidAccessPaths
			{
				ValidAccessPaths = validAccessPaths,
				InvalidAccessPaths = invalidAccessPaths
			};
		}

		/// <summary>
		/// A path counts as valid only when it has points and its first or last point equals the
		/// site position exactly; a path with no points is invalid.
		/// </summary>
		private bool IsGBAccessPathValid(AccessPath accessPath, ISiteData site)
		{
			return accessPath.Points.Count > 0 && AccessPathPointsValid(accessPath.Points[0].Point,
				accessPath.Points[accessPath.Points.Count - 1].Point, site.Position);
		}

		/// <summary>
		/// Collects a converted path for each site path whose approach or departure flag matches
		/// the direction; a null AccessPaths collection yields none.
		/// </summary>
		internal List<AccessPath> ResolvePaths(ISite site, AccessPathDirection pathDirection)
		{
			bool hasImpliedIntersectionEffect = true;
			var accessPaths = new List<AccessPath>();
			if (site.AccessPaths != null)
			{
				foreach (var completePath in site.AccessPaths)
				{
					if (IsPathDirectionCorrect(completePath, pathDirection))
					{
						accessPaths.Add(CreateAccessPathFromFullAccessPath(completePath, pathDirection, site));
					}
				}
			}

			// A two-point implied path is added only when the site has an intersection and no
			// explicit path of this direction was produced, so explicit paths always take
			// precedence.
			if (site.HasIntersection == hasImpliedIntersectionEffect && accessPaths.Any() == false)
			{
				accessPaths.Add(CreateImpliedAccessPath(site.Intersection.Value, site, pathDirection));
			}

			return accessPaths;
		}

		/// <summary>
		/// The implied path starts with a point built from the site and ends with a Direction point
		/// at the intersection.
		/// </summary>
		private AccessPath CreateImpliedAccessPath(Zennetia.GeoBase.LatLon intersection, ISite site, AccessPathDirection pathDirection)
		{
			var points = new List<PathPoint>();
			points.Add(AccessPathCreator.ToGBPathPoint(AccessPathCreator.ToPathPoint(site)));
			points.Add(new PathPoint(PathPoint.PointType.Direction, intersection, true, true));
			var gbAccessPath = AccessPathCreator.ToGBAccessPath(points, pathDirection);
			return gbAccessPath;
		}

		/// <summary>
		/// A path flagged both ways matches either direction, so it can feed both lists.
		/// </summary>
		private bool IsPathDirectionCorrect(IAccessPath path, AccessPathDirection pathDirection)
		{
			return (path.IsApproach && pathDirection == AccessPathDirection.Approach) ||
			       (path.IsDeparture && pathDirection == AccessPathDirection.Departure);
		}

		/// <summary>
		/// Any direction other than Approach reads the departure points.
		/// </summary>
		private IAccessPathPoint[] GetPathPoints(IAccessPath accessPath, AccessPathDirection pathDirection)
		{
			return pathDirection == AccessPathDirection.Approach
				? accessPath.ApproachPoints
				: accessPath.DeparturePoints;
		}

		private AccessPath CreateAccessPathFromFullAccessPath(IAccessPath completePath, AccessPathDirection pathDirection,
			ISite site)
		{
			return AccessPathCreator.ToGBAccessPath(CorrectIfNeeded(GetPathPoints(completePath, pathDirection), site),
				pathDirection);
		}

		/// <summary>
		/// Returns the points unchanged when there are none, when an end already sits on the site,
		/// or when neither end is near enough. Otherwise it inserts a Direction key point at the
		/// site position.
		/// </summary>
		private IAccessPathPoint[] CorrectIfNeeded(IAccessPathPoint[] accessPathPoints, ISite site)
		{
			if (accessPathPoints.Length == 0)
			{
				return accessPathPoints;
			}
			var first = accessPathPoints[0];
			var last = accessPathPoints[accessPathPoints.Length - 1];
			if (AccessPathPointsValid(first.Point, last.Point, site.Position) ||
			    !AccessPathWithinCorrectionThreshold(first, last, site))
			{
				return accessPathPoints;
			}

			//We want to insert a point at the begining or end of the list depending on the up/down stream nature of the points
			var offset = first.IsOnStreet && !last.IsOnStreet ? accessPathPoints.Length : 0;
			// Works on a new list, so the caller's array is left as it was.
			var pointList = accessPathPoints.ToList();
			pointList.Insert(offset, new AccessPathPoint(null)
			{
				PointType = PathPoint.PointType.Direction, Point = site.Position, IsKeyPoint = true, IsOnStreet = false
			});
			return pointList.ToArray();
		}

		private bool AccessPathPointsValid(Zennetia.GeoBase.LatLon firstPoint, Zennetia.GeoBase.LatLon lastPoint, Zennetia.GeoBase.LatLon site)
		{
			return firstPoint == site || lastPoint == site;
		}

		/// <summary>
		/// The first point qualifies on distance alone, while the last point must also be off the
		/// street.
		/// </summary>
		private bool AccessPathWithinCorrectionThreshold(IAccessPathPoint firstPoint, IAccessPathPoint lastPoint, ISite site)
		{
			return AccessPathPointWithinCorrectionThreshold(firstPoint.Point, site.Position) ||
			       (!lastPoint.IsOnStreet && AccessPathPointWithinCorrectionThreshold(lastPoint.Point, site.Position));
		}

		private bool AccessPathPointWithinCorrectionThreshold(Zennetia.GeoBase.LatLon p1, Zennetia.GeoBase.LatLon p2)
		{
			return p1.DistanceTo(p2, Zennetia.GeoBase.DistanceUnit.METERS) < ACCESS_PATH_CORRECTION_THRESHOLD_METERS;
		}

		/// <summary>
		/// Result pair returned by IdentifyValidAccessPaths.
		/// </summary>
		private struct ValidAndInvalidAccessPaths
		{
			public List<AccessPath> ValidAccessPaths { set; get; }

			public List<AccessPath> InvalidAccessPaths { set; get; }
		}
	}
}
