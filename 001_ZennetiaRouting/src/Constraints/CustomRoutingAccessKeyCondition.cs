/*
 * Parameterless condition marker whose name and description are the same fixed label.
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Constraints
{
	public struct CustomRoutingAccessKeyCondition : IConstraintCondition
	{
		public string Description { get { return Name; } }
		public string Name { get { return "Custom Routing Access Key"; } }
	}
}
