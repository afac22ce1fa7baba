/*
 * Contract for a condition: a short name plus a human-readable description.
 */
namespace Zennetia.Routing.Constraints
{
	public interface IConstraintCondition
	{
		string Description { get; }
		string Name { get; }
	}
}
