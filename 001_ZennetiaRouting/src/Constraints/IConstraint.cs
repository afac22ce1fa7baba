/*
 * Contract for a constraint: the links it covers, its conditions and its effects.
 */
using System.Collections.Generic;

namespace Zennetia.Routing.Constraints
{
	public interface IConstraint
	{
		IEnumerable<Link> Links { get; }
		IEnumerable<IConstraintCondition> Conditions { get; }
		IEnumerable<IConstraintEffect> Effects { get; }
	}
}
