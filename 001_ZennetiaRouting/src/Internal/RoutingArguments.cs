/*
 * Immutable argument set for routing calls: the base class holds strategy, start time and
 * identifiers, and this type adds the ordered stops. Copies go through the copy constructor, where
 * a null argument means keep the existing value, and both CreateCopyWithData overloads build on
 * it.
 */
namespace Zennetia.Routing.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    public class RoutingArguments : CommonArguments, ICreateCopyWithData<RoutingArguments, IRouteStop[]>
    {
        public RoutingArguments(
            IRoutingStrategy routingStrategy,
            DateTimeOffset routeStartTimestamp,
            string customerId,
            string driverId,
            string unitId,
            params IRouteStop[] stops) : base(routingStrategy, routeStartTimestamp, customerId, driverId, unitId)
        {
            // Stops are snapshotted into an immutable list, so later changes to the caller's array
            // do not show here.
            Stops = stops.ToImmutableList();
        }

        /// <summary>
        /// Passing null for strategy or stops keeps the other instance's value, so a copy cannot
        /// clear either one.
        /// </summary>
        public RoutingArguments(RoutingArguments other,
            IRoutingStrategy routingStrategy = null,
            IRouteStop[] stops = null) : this(
                routingStrategy ?? other.RoutingStrategy,
                other.RouteStartTimestamp,
                other.CustomerId,
                other.DriverId,
                other.UnitId,
                stops ?? other.Stops.ToArray()
            )
        {
        }

        /// <summary>
        /// Stops is never assigned on this path and stays null.
        /// </summary>
        internal RoutingArguments()
        {
        }

        public IEnumerable<IRouteStop> Stops { get; }

        public override CommonArguments CreateCopyWithData(IRoutingStrategy toReplace) =>
            new RoutingArguments(this, toReplace);

        /// <summary>
        /// A null array keeps the current stops rather than clearing them.
        /// </summary>
        public virtual RoutingArguments CreateCopyWithData(IRouteStop[] toReplace) =>
            new RoutingArguments(this, stops: toReplace);

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((RoutingArguments)obj);
        }

        public bool Equals(RoutingArguments obj)
        {
            // Stops must match in number and order.
            return obj != null &&
                   base.Equals(obj) &&
                   Stops.SequenceEqual(obj.Stops);
        }

        public override int GetHashCode() =>
            HashUtils.CombineHashCodes(
                base.GetHashCode(),
                Stops.Select(s => HashUtils.GetHashCode(s)).ToArray()
                );

        /// <summary>
        /// Appends the stops after the base text, separated by "; ".
        /// </summary>
        public override string ToString() =>
            $"{base.ToString()}, {nameof(Stops)}: " +
            $"{string.Join("; ", Stops.Select(s => s.ToString()))}";
    }
}
