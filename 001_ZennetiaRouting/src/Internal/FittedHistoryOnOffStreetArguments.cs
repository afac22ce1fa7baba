/*
 * Immutable argument bundle for a fitted-history request with on/off-street distance: the base
 * class holds the routing, vehicle, start time and identity fields, and this type adds an ordered
 * snapshot of GPS points with odometer deltas. Callers change one part at a time through the
 * CreateCopyWithData overloads, each building a new instance that reuses every other field.
 * Instances compare and hash by value, and point order counts.
 */
namespace Zennetia.Routing.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    public class FittedHistoryOnOffStreetArguments : FittedHistoryCommonArguments, ICreateCopyWithData<FittedHistoryOnOffStreetArguments, IEnumerable<IGpsPointWithDeltaOdometer>>
    {
        /// <summary>
        /// The params form lets callers pass points inline; it funnels into the enumerable
        /// constructor below.
        /// </summary>
        public FittedHistoryOnOffStreetArguments(
            IRoutingStrategy routingStrategy,
            Vehicle.IVehicle vehicle,
            DateTimeOffset routeStartTimestamp,
            string customerId,
            string driverId,
            string unitId,
            params IGpsPointWithDeltaOdometer[] gpsPoints
            ) : this(
                routingStrategy,
                vehicle,
                routeStartTimestamp,
                customerId,
                driverId,
                unitId,
                gpsPoints.ToImmutableList()
                )
        {
        }

        public FittedHistoryOnOffStreetArguments(
            IRoutingStrategy routingStrategy,
            Vehicle.IVehicle vehicle,
            DateTimeOffset routeStartTimestamp,
            string customerId,
            string driverId,
            string unitId,
            IEnumerable<IGpsPointWithDeltaOdometer> gpsPoints
            ) : base(
                routingStrategy,
                vehicle,
                routeStartTimestamp,
                customerId,
                driverId,
                unitId
                )
        {
            // Copied into an immutable list, so later changes to the caller's collection do not
            // reach this instance.
            GpsPoints = gpsPoints.ToImmutableList();
        }

        public IEnumerable<IGpsPointWithDeltaOdometer> GpsPoints { get; }

        /// <summary>
        /// Replaces only the GPS points; strategy, vehicle, start time and identifiers carry over.
        /// </summary>
        public FittedHistoryOnOffStreetArguments CreateCopyWithData(IEnumerable<IGpsPointWithDeltaOdometer> toReplace) =>
            new FittedHistoryOnOffStreetArguments(RoutingStrategy, Vehicle, RouteStartTimestamp, CustomerId, DriverId, UnitId, toReplace);

        /// <summary>
        /// Declared to return the base CommonArguments, so a caller needing this type must cast the
        /// result.
        /// </summary>
        public override CommonArguments CreateCopyWithData(IRoutingStrategy toReplace) =>
            new FittedHistoryOnOffStreetArguments(toReplace, Vehicle, RouteStartTimestamp, CustomerId, DriverId, UnitId, GpsPoints);

        /// <summary>
        /// Replaces only the vehicle and keeps the existing GPS points.
        /// </summary>
        public override FittedHistoryCommonArguments CreateCopyWithData(Vehicle.IVehicle toReplace) =>
            new FittedHistoryOnOffStreetArguments(RoutingStrategy, toReplace, RouteStartTimestamp, CustomerId, DriverId, UnitId, GpsPoints);

        /// <summary>
        /// Requires the exact runtime type, so an instance never equals another arguments type with
        /// the same common fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((FittedHistoryOnOffStreetArguments)obj);
        }

        /// <summary>
        /// Points must match one for one in the same order; the same points in another order are
        /// not equal.
        /// </summary>
        public bool Equals(FittedHistoryOnOffStreetArguments obj)
        {
            return obj != null &&
                   base.Equals(obj) &&
                   GpsPoints.SequenceEqual(obj.GpsPoints);
        }

        /// <summary>
        /// Passes the base hash plus one hash per GPS point, in sequence order, to
        /// HashUtils.CombineHashCodes.
        /// </summary>
        public override int GetHashCode() =>
            HashUtils.CombineHashCodes(
                base.GetHashCode(),
                GpsPoints.Select(gps => HashUtils.GetHashCode(gps)).ToArray()
                );
    }
}
