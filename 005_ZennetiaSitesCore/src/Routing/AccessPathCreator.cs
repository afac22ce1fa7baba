using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.Sites.Core.Models;
using AccessPath = Zennetia.GeoBase.InternalAPI.Routing.AccessPath.AccessPath;
using PathPoint = Zennetia.GeoBase.InternalAPI.Routing.AccessPath.PathPoint;

namespace Zennetia.Sites.Core.Routing
{
	/// <summary>
	/// Things that need to know about rapi constructs.
	/// Code above the rapi constructs (i.e. just site constructs)
	/// are handled by functions off SiteUtil
	/// </summary>
	internal static class AccessPathCreator
	{
		/// <summary>
		/// Converts to the geo base point, mapping None to Control so that the point always has a
		/// concrete type.
		/// </summary>
		public static PathPoint ToGBPathPoint(this IAccessPathPoint point)
		{
			var pointType = point.PointType == PathPoint.PointType.None
				? PathPoint.PointType.Control
				: point.PointType;

			return new PathPoint(pointType, point.Point, point.IsOnStreet, point.IsKeyPoint,
				point.PreviousLinkId, point.NextLinkId);
		}

		/// <summary>
		/// Turns a site into a single key point at its position, offroad on both link ids.
		/// </summary>
		public static IAccessPathPoint ToPathPoint(this ISite site)
		{
			return new AccessPathPoint
			{
				Point = site.Position,
				IsOnStreet = false,
				IsKeyPoint = true,
				PointType = PathPoint.PointType.Control
			};
		}

		public static AccessPath ToGBAccessPath(this IEnumerable<PathPoint> pathPoints, AccessPathDirection pathDirection)
		{
			// Convert access path points to list before attempting to validate the path.
			// (AccessPath constructor would fail if validation was attempted on an empty sequence of points).
			var pathList = pathPoints.ToList();

			// Approach paths are reversed so the point order matches the site-outward order the
			// constructor expects; for example A,B,C becomes C,B,A.
			if (pathDirection == AccessPathDirection.Approach)
			{
				pathList.Reverse();
			}

			try
			{
				return new AccessPath(pathList);
			}
			catch (System.ArgumentException e)
			{
				// Wraps validation failures in the domain exception and keeps the original as the
				// inner exception.
				throw new InvalidAccessPathException(e.Message, e);
			}
		}

		public static AccessPath ToGBAccessPath(this IEnumerable<IAccessPathPoint> pathPoints, AccessPathDirection pathDirection)
		{
			return pathPoints.Select(ToGBPathPoint).ToGBAccessPath(pathDirection);
		}
	}
}
