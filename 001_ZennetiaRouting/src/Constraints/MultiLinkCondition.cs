/*
 * Parameterless condition whose name and description are both the fixed label Multi-Link.
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Constraints
{
	public struct MultiLinkCondition : IConstraintCondition
	{
		public string Description { get { return "Multi-Link"; } }
		public string Name { get { return "Multi-Link"; } }
	}
}
