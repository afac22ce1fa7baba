/*
 * Arguments for a directions request: routing arguments plus the unit system and culture for the
 * output. Copies go through the copy constructor, where a null strategy or a null stop array means
 * keep the source's value. The two CreateCopyWithData overrides use that constructor to swap just
 * one of them. Equality and hashing extend the base ones with the two extra fields.
 */
using System;
using System.Globalization;
using System.Linq;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing
{
    public class DirectionsArguments : RoutingArguments
    {
        public DirectionsArguments(IRoutingStrategy routingStrategy,
            DateTimeOffset routeStartTimestamp, UnitSystem unitSystem, CultureInfo culture,
            string customerId,
            string driverId,
            string unitId,
            params IRouteStop[] stops)
            : base(routingStrategy, routeStartTimestamp, customerId, driverId, unitId, stops)
        {
            UnitSystem = unitSystem;
            Culture = culture;
        }

        /// <summary>
        /// Stops are copied into a fresh array with ToArray. Passing null here cannot clear the
        /// strategy or the stops; it only keeps the source's values.
        /// </summary>
        public DirectionsArguments(DirectionsArguments other, IRoutingStrategy routingStrategy = null,
            IRouteStop[] stops = null)
            : this(routingStrategy ?? other.RoutingStrategy, other.RouteStartTimestamp, other.UnitSystem,
                other.Culture,
                other.CustomerId,
                other.DriverId,
                other.UnitId, stops ?? other.Stops.ToArray())
        {
        }

        // This is because we need an empty constructor for deserializing
        // ReSharper disable once UnusedMember.Global
        internal DirectionsArguments()
        {
        }

        public UnitSystem UnitSystem
        {
            get; 
        }

        public CultureInfo Culture
        {
            get; 
        }

        /// <summary>
        /// Replaces only the strategy; the stops and every other field come from this instance.
        /// </summary>
        public override CommonArguments CreateCopyWithData(IRoutingStrategy toReplace)
        {
            return new DirectionsArguments(this, toReplace, null);
        }

        /// <summary>
        /// Replaces only the stops and keeps this instance's strategy, time, culture and
        /// identifiers.
        /// </summary>
        public override RoutingArguments CreateCopyWithData(IRouteStop[] toReplace)
        {
            return new DirectionsArguments(this, null, toReplace);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((DirectionsArguments) obj);
        }

        public bool Equals(DirectionsArguments obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The inherited comparison runs first, then the unit system and the culture.
            return base.Equals(obj)
                   && Equals(UnitSystem, obj.UnitSystem)
                   && Equals(Culture, obj.Culture);
        }

        public override int GetHashCode()
        {
            // Uses the same three parts that Equals checks, so equal instances hash alike.
            return Internal.HashUtils.CombineHashCodes(
                base.GetHashCode(),
                Internal.HashUtils.GetHashCode(UnitSystem),
                Internal.HashUtils.GetHashCode(Culture));
        }

        public override string ToString()
        {
            // Appends the two extra fields to the inherited text; a culture prints as its name,
            // such as en-US.
            return $"{base.ToString()}, {nameof(UnitSystem)}: {UnitSystem}, {nameof(Culture)}: {Culture}";
        }
    }
}
