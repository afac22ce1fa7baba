/*
 * Arguments for fitting a recorded GPS trace: the fitted-history common fields plus an ordered
 * list of GPS points. The points are snapshotted into an immutable list on construction. Three
 * CreateCopyWithData methods each rebuild the object with the points, the strategy or the vehicle
 * replaced. Equality and hashing both treat the points as an ordered sequence, so the same points
 * in a different order are not equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing
{
    public class FittedHistoryArguments : FittedHistoryCommonArguments,
        ICreateCopyWithData<FittedHistoryArguments, IEnumerable<IGpsPoint>>
    {
        public FittedHistoryArguments(IRoutingStrategy routingStrategy, IVehicle vehicle,
            DateTimeOffset routeStartTimestamp, string customerId,
            string driverId,
            string unitId,
            IEnumerable<IGpsPoint> gpsPoints)
            : base(routingStrategy, vehicle, routeStartTimestamp, customerId, driverId, unitId)
        {
            // ToImmutableList takes a snapshot, so later changes to the caller's collection do not
            // show up here; the sequence is enumerated once.
            GpsPoints = gpsPoints.ToImmutableList();
        }

        // This is because we need an empty constructor for deserializing
        // ReSharper disable once UnusedMember.Global
        internal FittedHistoryArguments() { }

        public IEnumerable<IGpsPoint> GpsPoints { get; }

        /// <summary>
        /// The new points pass through the constructor again, so they are snapshotted as well.
        /// </summary>
        public FittedHistoryArguments CreateCopyWithData(IEnumerable<IGpsPoint> toReplace)
        {
            return new FittedHistoryArguments(RoutingStrategy, Vehicle, RouteStartTimestamp, CustomerId, DriverId,
                UnitId,
                toReplace);
        }

        public override CommonArguments CreateCopyWithData(IRoutingStrategy toReplace)
        {
            return new FittedHistoryArguments(toReplace, Vehicle, RouteStartTimestamp, CustomerId, DriverId, UnitId,
                GpsPoints);
        }

        public override FittedHistoryCommonArguments CreateCopyWithData(IVehicle toReplace)
        {
            return new FittedHistoryArguments(RoutingStrategy, toReplace, RouteStartTimestamp, CustomerId, DriverId,
                UnitId,
                GpsPoints);
        }

        public override bool Equals(object obj)
        {
            if (obj == null
                || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((FittedHistoryArguments) obj);
        }

        public bool Equals(FittedHistoryArguments obj)
        {
            if (obj == null)
            {
                return false;
            }
            // SequenceEqual compares point by point in order, using each point's Equals.
            return base.Equals(obj)
                   && GpsPoints.SequenceEqual(obj.GpsPoints);
        }

        public override int GetHashCode()
        {
            // The base hash comes first, then each point's hash in order, matching the ordered
            // comparison in Equals.
            return Internal.HashUtils.CombineHashCodes(base.GetHashCode(),
                GpsPoints.Select(g => Internal.HashUtils.GetHashCode(g)).ToArray());
        }
    }
}
