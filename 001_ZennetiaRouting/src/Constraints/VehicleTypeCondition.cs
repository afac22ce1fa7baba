/*
 * Condition listing restricted vehicle types, with order-sensitive sequence equality and a
 * description such as "Restricted Vehicle Types are Bus, Taxi".
 */
using System.Collections.Generic;
using System.Linq;

using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing.Constraints
{
	public class VehicleTypeCondition : IConstraintCondition
	{
		public VehicleTypeCondition(IEnumerable<VehicleType> vehicleTypes)
		{
			// Null becomes an empty sequence. The description then ends after "are ", and
			// SequenceEqual still works.
			VehicleTypes = vehicleTypes ?? Enumerable.Empty<VehicleType>();
		}

		public string Description { get { return Name + " are " + string.Join(", ", VehicleTypes.Select(t => t.ToString()).ToArray()); } }
		public IEnumerable<VehicleType> VehicleTypes { get; private set; }
		public string Name { get { return "Restricted Vehicle Types"; } }

		public override bool Equals(object obj)
		{
			if (null == obj || GetType() != obj.GetType())
				return false;

			return Equals((VehicleTypeCondition)obj);
		}

		public bool Equals(VehicleTypeCondition obj)
		{
			if (null == obj)
				return false;

			return VehicleTypes.SequenceEqual(obj.VehicleTypes);
		}

		public override int GetHashCode()
		{
			// Falls back to 0 when the helper yields a null hash for the sequence.
			return HashUtils.GetHashCode(VehicleTypes) ?? 0;
		}
	}
}
