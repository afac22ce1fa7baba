/*
 * One load carried by a vehicle: its load type and its weight.
 */
namespace Zennetia.Routing
{
	public interface ILoadSpec
	{
		LoadType Type { get; }
		Weight Weight { get; }
	}
}
