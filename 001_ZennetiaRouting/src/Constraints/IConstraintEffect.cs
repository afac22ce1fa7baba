/*
 * Contract for a constraint effect, exposing only a readable description.
 */
namespace Zennetia.Routing.Constraints
{
	public interface IConstraintEffect
	{
		string Description { get; }
	}
}
