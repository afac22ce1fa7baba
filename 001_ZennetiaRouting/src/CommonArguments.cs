/*
 * Immutable base for routing request arguments. It holds the strategy, the start time and the
 * customer, driver and unit identifiers, and gives value equality with a matching hash over them.
 * Subclasses add their own fields and chain their Equals and GetHashCode through these. They also
 * override CreateCopyWithData so that a copy with a new strategy keeps the caller's concrete type.
 */
using System;

namespace Zennetia.Routing
{
    public abstract class CommonArguments : ICreateCopyWithData<CommonArguments, IRoutingStrategy>
    {
        /// <summary>
        /// Each subclass returns a new instance of its own type with only the strategy swapped; the
        /// getter-only properties of the source stay as they were.
        /// </summary>
        public abstract CommonArguments CreateCopyWithData(IRoutingStrategy toReplace);

        public CommonArguments(IRoutingStrategy routingStrategy,
            DateTimeOffset routeStartTimestamp,
            string customerId,
            string driverId,
            string unitId)
        {
            // A null strategy is replaced by a default RoutingStrategy, so instances built through
            // this constructor always have a non-null RoutingStrategy.
            RoutingStrategy = routingStrategy ?? new RoutingStrategy();
            RouteStartTimestamp = routeStartTimestamp;
            CustomerId = customerId;
            DriverId = driverId;
            UnitId = unitId;
        }

        // This is because we need an empty constructor for deserializing
        // ReSharper disable once UnusedMember.Global
        internal CommonArguments()
        {
        }

        public IRoutingStrategy RoutingStrategy
        {
            get;
        }

        public DateTimeOffset RouteStartTimestamp
        {
            get;
        }

        public string CustomerId
        {
            get;
        }

        public string DriverId
        {
            get;
        }

        public string UnitId
        {
            get;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so an instance of one subclass never equals an
            // instance of another, even with the same common fields.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((CommonArguments) obj);
        }

        public bool Equals(CommonArguments obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The static Equals copes with null on either side. DateTimeOffset equality compares
            // the UTC instant, so 10:00+02:00 equals 08:00+00:00.
            return Equals(RoutingStrategy, obj.RoutingStrategy)
                   && Equals(RouteStartTimestamp, obj.RouteStartTimestamp)
                   && Equals(CustomerId, obj.CustomerId)
                   && Equals(DriverId, obj.DriverId)
                   && Equals(UnitId, obj.UnitId);
        }

        public override int GetHashCode()
        {
            // Fields are folded in the same order that Equals compares them, and a null identifier
            // contributes 0.
            return Internal.HashUtils.CombineHashCodes(Internal.HashUtils.GetHashCode(RoutingStrategy),
                Internal.HashUtils.GetHashCode(RouteStartTimestamp),
                Internal.HashUtils.GetHashCode(CustomerId),
                Internal.HashUtils.GetHashCode(DriverId),
                Internal.HashUtils.GetHashCode(UnitId));
        }
    }
}
