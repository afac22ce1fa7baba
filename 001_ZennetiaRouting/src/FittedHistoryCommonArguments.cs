/*
 * Middle layer for fitted-history requests that adds a vehicle to the common arguments. Subclasses
 * must supply a copy that swaps only the vehicle. Equality and hashing chain the vehicle onto the
 * base fields.
 */
using System;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing
{
    public abstract class FittedHistoryCommonArguments : CommonArguments,
        ICreateCopyWithData<FittedHistoryCommonArguments, IVehicle>
    {
        /// <summary>
        /// Each subclass returns its own concrete type with the vehicle replaced.
        /// </summary>
        public abstract FittedHistoryCommonArguments CreateCopyWithData(IVehicle toReplace);

        public FittedHistoryCommonArguments(IRoutingStrategy routingStrategy, IVehicle vehicle, DateTimeOffset routeStartTimestamp,
            string customerId, string driverId, string unitId)
            : base(routingStrategy, routeStartTimestamp, customerId, driverId, unitId)
        {
            Vehicle = vehicle;
        }

        // This is because we need an empty constructor for deserializing
        // ReSharper disable once UnusedMember.Global
        internal FittedHistoryCommonArguments()
        {
        }

        public IVehicle Vehicle { get; }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((FittedHistoryCommonArguments) obj);
        }

        public bool Equals(FittedHistoryCommonArguments obj)
        {
            if (obj == null)
            {
                return false;
            }
            // base.Equals binds to the CommonArguments overload, so the common fields are checked
            // before the vehicle. A null vehicle equals only another null vehicle.
            return base.Equals(obj)
                   && Equals(Vehicle, obj.Vehicle);
        }

        public override int GetHashCode()
        {
            // The base hash seeds the fold and the vehicle's hash, or 0 for null, is mixed in
            // after it.
            return Internal.HashUtils.CombineHashCodes(base.GetHashCode(),
                Internal.HashUtils.GetHashCode(Vehicle));
        }
    }
}
