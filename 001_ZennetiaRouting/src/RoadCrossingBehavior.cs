/*
 * Three graded crossing policies, from allowed through discouraged to forbidden.
 */
namespace Zennetia.Routing
{
	public enum RoadCrossingBehavior
	{
		Allowed = 0,
		Discouraged = 1,
		Forbidden = 2,
	}
}
