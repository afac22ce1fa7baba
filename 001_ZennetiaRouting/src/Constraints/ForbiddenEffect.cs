/*
 * Effect with no data whose description is the fixed word Forbidden.
 */
namespace Zennetia.Routing.Constraints
{
	public struct ForbiddenEffect : IConstraintEffect
	{
		public string Description { get { return "Forbidden"; } }
	}
}
