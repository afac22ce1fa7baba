/*
 * Matches a vehicle position to the directions polyline. Localize scores every segment with a
 * quick distance-plus-heading cost and keeps the cheapest. It then builds a full VehicleRoutePoint
 * on that one segment, or a distance-only candidate when no segment was scored. The approach-path
 * and rejoin helpers act only on an off-route candidate. They either try the remaining route
 * segments from the destination's approach path onward, or replace the candidate with a straight
 * segment from the vehicle to the nearest point of a yard access path.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation
{
	public class VehicleLocalizer
	{
		/// <summary>
		/// Set once by the constructor. Segment i runs from point i to point i+1.
		/// </summary>
		private LatLon[] _directionsPoints;
		private NavigationStop _departure;
		private NavigationStop _destination;

		public VehicleLocalizer(LatLon[] directionsPoints, NavigationStop departure, NavigationStop destination)
		{
			_directionsPoints = directionsPoints;
			_departure = departure;
			_destination = destination;
		}

		public VehicleRoutePoint Localize(VehiclePosition position, VehicleRoutePointConfiguration config, VehicleRoutePoint prevRoutePoint)
		{
			VehicleRoutePoint bestLocalizationCandidate = null;
			// Stays -1 when the route has fewer than two points, because then no segment is
			// scored.
			int previousPointIndex = -1;
			double bestCost = double.MaxValue;

			for (int routeIndex = 1; routeIndex < _directionsPoints.Length; ++routeIndex)
			{
				double projection = 0;
				double quickDist = MathUtil.QuickDistanceFromPointToLine(position.Position.location, _directionsPoints[routeIndex - 1], _directionsPoints[routeIndex], DistanceUnit.METERS, out projection);
				// Degrees are divided by 10 so heading weighs less than distance. A segment 20 m
				// away and aligned costs 20. One 5 m away but 180° opposite costs 5 + 18 = 23, so
				// the first wins.
				double quickHeadingDist = Math.Abs(MathUtil.HeadingDiff(MathUtil.GetHeading(_directionsPoints[routeIndex - 1], _directionsPoints[routeIndex]), position.Position.heading)) / 10.0;

				// This is not an actual distance -- we will use this temporarily to determine the nearest route point.
				// This will be replaced with an actual distance in the next phase.
				double cost = quickDist + quickHeadingDist;

				// Strict less-than keeps the earliest segment on ties.
				if (cost < bestCost)
				{
					previousPointIndex = routeIndex - 1;
					bestCost = cost;
				}
			}

			// The candidate is still null here, so any valid index assigns it. The fallback below
			// applies only when previousPointIndex is -1.
			TryLocalizeToSegment(position, config, previousPointIndex, ref bestLocalizationCandidate);
			bestLocalizationCandidate = bestLocalizationCandidate ?? GetCandidate(position, config, previousPointIndex);

			return bestLocalizationCandidate;
		}

		/// <summary>
		/// Builds a candidate on the two-point segment that starts at pointIndex. It replaces
		/// bestCandidate only when none exists or the new one costs less. Returns early without
		/// change when pointIndex is negative, the last point or beyond.
		/// </summary>
		private bool TryLocalizeToSegment(VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config, int pointIndex, ref VehicleRoutePoint bestCandidate)
		{
			bool localizedToSegment = false;
			// A segment needs point pointIndex+1, so -1 and the last index are rejected.
			if (pointIndex < 0 || pointIndex >= _directionsPoints.Length - 1) { return localizedToSegment; }

			LatLon[] nearbyRoute = new LatLon[] { _directionsPoints[pointIndex], _directionsPoints[pointIndex + 1] };

			// The route point is measured on a two-point line, so its RouteSegment is relative.
			// LastPointIndex records the real index in the full route.
			VehicleRoutePoint candidateRoutePoint = new VehicleRoutePoint(nearbyRoute, vehiclePosition, config) { LastPointIndex = pointIndex };

			if (bestCandidate == null || candidateRoutePoint.Cost < bestCandidate.Cost)
			{
				bestCandidate = candidateRoutePoint;
				localizedToSegment = true;
			}

			return localizedToSegment;
		}

		private VehicleRoutePoint GetCandidate(VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config, int previousPointIndex)
		{
			var pos = vehiclePosition.Position;
			// The fallback has the vehicle's own location as its position and alignment 0. Its
			// distance is measured to point previousPointIndex+1.
			return new VehicleRoutePoint(pos.location.DistanceTo(_directionsPoints[previousPointIndex + 1], DistanceUnit.METERS), vehiclePosition.Position.location, 0, 0, 0, new LatLon[0], config) { LastPointIndex = previousPointIndex };
		}

		private void TryLocalizeToApproachPath(VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config, int previousPointIndex, ref VehicleRoutePoint bestCandidate)
		{
			if (bestCandidate.IsOffRoute)
			{
				LatLon[] destinationApproachPath = _destination != null ? _destination.GetAccessPathPoints(_directionsPoints, false) : new LatLon[0];
				if (destinationApproachPath.Length != 0 && previousPointIndex != -1)
				{
					// Advances to the route point equal to the approach path's start. If none
					// matches, the index reaches Length and the next loop does nothing.
					while (previousPointIndex < _directionsPoints.Length && _directionsPoints[previousPointIndex] != destinationApproachPath[0])
					{
						previousPointIndex++;
					}

					// TryLocalizeToSegment skips the last index and replaces the candidate only
					// when it is cheaper.
					while (previousPointIndex < _directionsPoints.Length)
					{
						TryLocalizeToSegment(vehiclePosition, config, previousPointIndex, ref bestCandidate);
						previousPointIndex++;
					}
				}
			}
		}

		private void TryRejoinAccessPaths(VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config, int previousPointIndex, ref VehicleRoutePoint bestCandidate)
		{
			if (bestCandidate.IsOffRoute)
			{
				// The departure yard is checked first. The destination yard is tried only when the
				// vehicle is not inside it.
				if (_departure != null && _departure.IsInsideYard(vehiclePosition.Position.location))
				{
					LatLon[] origionAccessPath = _departure.GetAccessPathPoints(_directionsPoints, true);

					if (origionAccessPath.Length != 0)
					{
						RejoinAndLocalizeToAccessPath(vehiclePosition, config, previousPointIndex, origionAccessPath, ref bestCandidate);
					}
				}
				else if (_destination.IsInsideYard(vehiclePosition.Position.location))
				{
					LatLon[] destinationAccessPath = _destination.GetAccessPathPoints(_directionsPoints, false);

					if (destinationAccessPath.Length != 0)
					{
						RejoinAndLocalizeToAccessPath(vehiclePosition, config, previousPointIndex, destinationAccessPath, ref bestCandidate);
					}
				}
			}
		}

		private void RejoinAndLocalizeToAccessPath(VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config, int previousPointIndex, LatLon[] path, ref VehicleRoutePoint bestCandidate)
		{
			LatLon[] rejoinSegment = RejoinAccessPath(vehiclePosition.Position.location, path);
			// Replaces the candidate regardless of cost.
			bestCandidate = LocalizeToInferredSegment(vehiclePosition, config, rejoinSegment, previousPointIndex);
		}

		private LatLon[] RejoinAccessPath(LatLon vehicleLocation, LatLon[] path)
		{
			int junk;
			// The segment index of the closest point is not needed.
			var rejoinPoint = MathUtil.QuickClosestPointOnLineString(vehicleLocation, path, out junk);
			return new LatLon[] { vehicleLocation, rejoinPoint };
		}

		private VehicleRoutePoint LocalizeToInferredSegment(VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config, LatLon[] inferredSegment, int previousPointIndex)
		{
			// inferredSegment is a 2-point LatLon[] that represents a line that analog for the vehicle's route.
			LatLon segStart = inferredSegment[0];
			LatLon segEnd = inferredSegment[1];
			
			// 180 marks the point unaligned when the vehicle is stationary or the segment has zero
			// length.
			double alignmentToVehicle = 180;
			double routeHeading = MathUtil.GetHeading(segStart, segEnd);

			if (vehiclePosition.IsMoving() && segStart != segEnd)
			{
				alignmentToVehicle = Math.Abs(MathUtil.HeadingDiff(routeHeading, vehiclePosition.Position.heading));
			}
			
			// Distance is 0 and the inferred segment is non-empty, so IsOnInferredSegment is true.
			return new VehicleRoutePoint(0, vehiclePosition.Position.location, alignmentToVehicle, routeHeading, 0, inferredSegment, config) { LastPointIndex = previousPointIndex };
		}
	}
}
