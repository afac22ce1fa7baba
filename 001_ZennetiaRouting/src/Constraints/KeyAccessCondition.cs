/*
 * Parameterless condition; its name and description are both the label Key Access.
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Constraints
{
	public struct KeyAccessCondition : IConstraintCondition
	{
		public string Description { get { return Name; } }
		public string Name { get { return "Key Access"; } }
	}
}
