using System;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation
{
	/// <summary>
	/// A candidate match of the vehicle on the route, scored by Cost, where lower is better.
	/// </summary>
	public class VehicleRoutePoint
	{
		private double AlignmentToVehicle;
		private double _alignedDeviationMeters;
		private double _unalignedDeviationMeters;

		public VehicleRoutePoint(LatLon[] routeLine, VehiclePosition vehiclePosition, VehicleRoutePointConfiguration config)
		{
			int vehicleRouteSegment;
			// vehicleRouteSegment is the index of the nearest segment in routeLine. It selects
			// that segment's start and end points below.
			this.DistanceFromVehicle = MathUtil.DistToUnits(MathUtil.Distance(routeLine, out vehicleRouteSegment, vehiclePosition.Position.location), DistanceUnit.METERS);
			this.RouteSegment = vehicleRouteSegment;

			var start = routeLine[this.RouteSegment];
			var end = routeLine[this.RouteSegment + 1];

			// A stopped vehicle keeps 180, so it is never aligned.
			AlignmentToVehicle = 180;
			// A zero-length segment has no heading, so the vehicle's own heading is used instead.
			if (start != end)
			{
				this.RouteHeading = MathUtil.GetHeading(start, end);
			}
			else
			{
				this.RouteHeading = vehiclePosition.Position.heading;
			}

			if (vehiclePosition.IsMoving())
			{
				AlignmentToVehicle = Math.Abs(MathUtil.HeadingDiff(this.RouteHeading, vehiclePosition.Position.heading));
			}

			this.PositionOnRoute = MathUtil.QuickClosestPointOnLine(vehiclePosition.Position.location, start, end);

			_alignedDeviationMeters = config.AlignedDeviationMeters;
			_unalignedDeviationMeters = config.UnalignedDeviationMeters;

			// An empty array marks a point on the real route, since IsOnInferredSegment checks for
			// a non-empty one.
			InferredSegment = new LatLon[]{};
		}

		public VehicleRoutePoint(double distanceFromVehicle, LatLon positionOnRoute, double alignmentToVehicle, double routeHeading, int routeSegment, LatLon[] inferredSegment, VehicleRoutePointConfiguration config)
		{
			this.DistanceFromVehicle = distanceFromVehicle;
			this.PositionOnRoute = positionOnRoute;
			this.AlignmentToVehicle = alignmentToVehicle;
			this.RouteHeading = routeHeading;
			this.RouteSegment = routeSegment;

			_alignedDeviationMeters = config.AlignedDeviationMeters;
			_unalignedDeviationMeters = config.UnalignedDeviationMeters;

			InferredSegment = inferredSegment;
		}

		/// <summary>
		/// This candidate is 100 m away at alignment 180, so it is off route under the default 30 m
		/// limits. Its cost is 100*0.9 + 180 = 270.
		/// </summary>
		public VehicleRoutePoint(VehicleRoutePointConfiguration config) : this(100, new LatLon(), 180, 0, 0, new LatLon[] { }, config) { }

		public LatLon[] InferredSegment { get; private set; }

		public double DistanceFromVehicle { get; private set; }

		public double RouteHeading { get; private set; }

		/// <summary> 
		/// Aligned means that the vehicle is traveling in roughly the same direction as the route. 
		/// This is important to determine for two reasons. 
		/// First, the route can cross itself (aka: alternate legs) and when it does we need a way to determine which leg is correct. 
		/// Second, the route can include lengths of road where it travels in both directions on the same road, and in this cases it would be incorrect to say the vehicle is on route
		/// just because the route is near the vehicle. For that reason we need to know whether the vehicle is heading in the correct direction on the route or not.
		/// Additionally, we also need to know if a vehicle is traveling backwards on the route (this can happen when the route double-backs on itself at a turn around). Since in
		/// this case we are off route that is akin to misalignment (we aren't traveling along the route in the appropriate direction).
		/// </summary>
		public bool IsAligned
		{
			// The comparison is strict, so exactly 45 degrees counts as unaligned.
			get { return (this.AlignmentToVehicle < 45); }
		}

		public bool IsOnInferredSegment
		{
			get { return this.InferredSegment.Any(); }
		}

		public double Cost
		{
			get
			{
				// Alignment is clamped to 30..180, so headings closer than 30 degrees earn no
				// further preference. Example: 20 m at 10 degrees costs 20*0.9 + 30 = 48.
				var movingCost = this.AlignmentToVehicle;
				movingCost = MathUtil.Clamp(movingCost, 30, 180);

				return (DistanceFromVehicle * 0.9) + (movingCost * 1.0);
			}
		}

		/// <summary> 
		/// Off route if not close to route or not aligned to route.
		/// </summary>
		public bool IsOffRoute { get { return (DistanceFromVehicle > (IsAligned ? _alignedDeviationMeters : _unalignedDeviationMeters)); } }
		public bool IsOnRoute { get { return !IsOffRoute; } }

		public bool IsOnRouteAndAligned { get { return (IsAligned && IsOnRoute); } }

		public LatLon PositionOnRoute { get; private set; }

		public int RouteSegment { get; private set; }

		/// <summary>
		/// -1 means no known point index. ResetPointIndex sets it to 0.
		/// </summary>
		internal int LastPointIndex = -1;

		public void ResetPointIndex()
		{
			LastPointIndex = 0;
		}

		/// <summary>
		/// A null movement sets -1. Otherwise the intersection's location index is used.
		/// </summary>
		public void SetPreviousIntersection(Movement movement)
		{
			LastPointIndex = (movement != null) ? LastPointIndex = movement.Dir.IntersectionDescription.LocationIndex : -1;
		}
	}

	/// <summary>
	/// Holds separate limits for aligned and unaligned candidates, both 30 m by default.
	/// </summary>
	public class VehicleRoutePointConfiguration
	{
		private const double _defaultDeviationMeters = 30;

		public double AlignedDeviationMeters { get; private set; }
		public double UnalignedDeviationMeters { get; private set; }

		public VehicleRoutePointConfiguration() : this(_defaultDeviationMeters, _defaultDeviationMeters) {}
		public VehicleRoutePointConfiguration(double alignedDeviationMeters, double unalignedDeviationMeters)
		{
			this.AlignedDeviationMeters = alignedDeviationMeters;
			this.UnalignedDeviationMeters = unalignedDeviationMeters;
		}
	}
}
