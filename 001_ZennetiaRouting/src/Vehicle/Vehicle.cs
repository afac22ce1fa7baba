/*
 * Immutable vehicle description for routing, in which every attribute is an IResolvable that is
 * either resolved to a value or left unresolved. The constructor turns any omitted attribute into
 * an unresolved Resolvable, so no property is null after construction. Equals, GetHashCode and
 * ToString rely on that and call into each attribute without null checks. Two vehicles are equal
 * only when they have the same runtime type and every attribute, resolved or not, compares equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing.Vehicle
{
    public class Vehicle : IVehicle
    {
        /// <summary>
        /// Every parameter is optional, so callers name just the attributes they know. For example,
        /// new Vehicle(height: h) supplies only the height and leaves the rest unresolved.
        /// </summary>
        public Vehicle(IResolvable<VehicleType> vehicleType = null,
            IResolvable<Distance> height = null,
            IResolvable<Distance> length = null,
            IResolvable<Distance> width = null,
            IResolvable<Distance> kingpinToLastAxle = null,
            IResolvable<int> numberOfAxles = null,
            IResolvable<int> numberOfTrailers = null,
            IResolvable<int> numberOfWheels = null,
            IResolvable<Weight> unladenWeight = null,
            IResolvable<Weight> grossWeight = null,
            IResolvable<IEnumerable<ILoadSpec>> loads = null)
        {
            // Defaulting each null to a fresh unresolved Resolvable keeps every property non-null,
            // which Equals, GetHashCode and ToString depend on.
            Type = vehicleType ?? new Resolvable<VehicleType>();
            Height = height ?? new Resolvable<Distance>();
            Length = length ?? new Resolvable<Distance>();
            Width = width ?? new Resolvable<Distance>();
            KingpinToLastAxle = kingpinToLastAxle ?? new Resolvable<Distance>();
            NumberOfAxles = numberOfAxles ?? new Resolvable<int>();
            NumberOfTrailers = numberOfTrailers ?? new Resolvable<int>();
            NumberOfWheels = numberOfWheels ?? new Resolvable<int>();
            UnladenWeight = unladenWeight ?? new Resolvable<Weight>();
            Loads = loads ?? new Resolvable<IEnumerable<ILoadSpec>>();
            GrossWeight = grossWeight ?? new Resolvable<Weight>();
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public IResolvable<VehicleType> Type
        {
            get;
        }

        public IResolvable<Distance> Height
        {
            get;
        }

        public IResolvable<Distance> Length
        {
            get;
        }

        public IResolvable<Distance> Width
        {
            get;
        }

        public IResolvable<Distance> KingpinToLastAxle
        {
            get;
        }

        public IResolvable<int> NumberOfAxles
        {
            get;
        }

        public IResolvable<int> NumberOfTrailers
        {
            get;
        }

        public IResolvable<int> NumberOfWheels
        {
            get;
        }

        public IResolvable<Weight> UnladenWeight
        {
            get;
        }

        public IResolvable<Weight> GrossWeight
        {
            get;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public IResolvable<IEnumerable<ILoadSpec>> Loads
        {
            get;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a subclass instance never equals a Vehicle
            // with the same attributes.
            if (obj == null
                || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((Vehicle) obj);
        }

        public bool Equals(Vehicle obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Comparison is delegated to each attribute's own Equals, so whether two unresolved
            // attributes match, and how load lists compare, is decided by the Resolvable
            // implementation.
            return Type.Equals(obj.Type)
                   && Height.Equals(obj.Height)
                   && Length.Equals(obj.Length)
                   && Width.Equals(obj.Width)
                   && KingpinToLastAxle.Equals(obj.KingpinToLastAxle)
                   && NumberOfAxles.Equals(obj.NumberOfAxles)
                   && NumberOfTrailers.Equals(obj.NumberOfTrailers)
                   && NumberOfWheels.Equals(obj.NumberOfWheels)
                   && UnladenWeight.Equals(obj.UnladenWeight)
                   && GrossWeight.Equals(obj.GrossWeight)
                   && Loads.Equals(obj.Loads);
        }

        public override int GetHashCode()
        {
            // Hashes are collected in the same order in which Equals compares the attributes.
            var restHashes = new[]
            {
                HashUtils.GetHashCode(Type),
                HashUtils.GetHashCode(Height),
                HashUtils.GetHashCode(Length),
                HashUtils.GetHashCode(Width),
                HashUtils.GetHashCode(KingpinToLastAxle),
                HashUtils.GetHashCode(NumberOfAxles),
                HashUtils.GetHashCode(NumberOfTrailers),
                HashUtils.GetHashCode(NumberOfWheels),
                HashUtils.GetHashCode(UnladenWeight),
                HashUtils.GetHashCode(GrossWeight),
                HashUtils.GetHashCode(Loads)
            };
            // The first hash seeds the fold, and the remaining ten are rotated and XORed in turn.
            return HashUtils.CombineHashCodes(restHashes.First(), restHashes.Skip(1).ToArray());
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Each attribute prints through its own ToString. GrossWeight is written before
            // UnladenWeight, unlike the property order.
            sb.Append($"{nameof(Type)}: {Type}, " +
                      $"{nameof(Height)}: {Height}, " +
                      $"{nameof(Length)}: {Length}, " +
                      $"{nameof(Width)}: {Width}, ");
            sb.Append($"{nameof(KingpinToLastAxle)}: {KingpinToLastAxle}, " +
                      $"{nameof(NumberOfAxles)}: {NumberOfAxles}, " +
                      $"{nameof(NumberOfTrailers)}: {NumberOfTrailers}, ");
            sb.Append($"{nameof(NumberOfWheels)}: {NumberOfWheels}, " +
                      $"{nameof(GrossWeight)}: {GrossWeight}, " +
                      $"{nameof(UnladenWeight)}: {UnladenWeight}, ");
            sb.Append($"{nameof(Loads)}: {Loads}");
            return sb.ToString();
        }
    }
}
