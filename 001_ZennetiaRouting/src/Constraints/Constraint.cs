/*
 * A constraint that bundles conditions, effects and links, with value equality over all three
 * sequences.
 */
using System.Collections.Generic;
using System.Linq;

using Zennetia.Routing.Internal;

namespace Zennetia.Routing.Constraints
{
	public class Constraint : IConstraint
	{
		public Constraint(IEnumerable<IConstraintCondition> conditions,
		                  IEnumerable<IConstraintEffect> effects,
		                  IEnumerable<Link> links)
		{
			// Null arguments become empty sequences, so SequenceEqual in Equals is never handed a
			// null collection.
			Conditions = conditions ?? Enumerable.Empty<IConstraintCondition>();
			Effects = effects ?? Enumerable.Empty<IConstraintEffect>();
			Links = links ?? Enumerable.Empty<Link>();
		}

		public IEnumerable<IConstraintCondition> Conditions { get; private set; }
		public IEnumerable<IConstraintEffect> Effects { get; private set; }
		public IEnumerable<Link> Links { get; private set; }

		public override bool Equals(object obj)
		{
			// The runtime types must match exactly, so an instance of a derived class never equals
			// a plain Constraint.
			if (null == obj || GetType() != obj.GetType())
				return false;

			return Equals((Constraint)obj);
		}

		public bool Equals(Constraint obj)
		{
			if (null == obj)
				return false;

			// Equality is order-sensitive, so the same items in a different order compare unequal.
			// Each element is compared with its own Equals.
			return Conditions.SequenceEqual(obj.Conditions) &&
			       Effects.SequenceEqual(obj.Effects) &&
			       Links.SequenceEqual(obj.Links);
		}

		public override int GetHashCode()
		{
			return HashUtils.CombineHashCodes(HashUtils.GetHashCode(Conditions), HashUtils.GetHashCode(Effects), HashUtils.GetHashCode(Links));
		}
	}
}
