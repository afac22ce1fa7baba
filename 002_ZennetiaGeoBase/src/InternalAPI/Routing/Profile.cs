
/*
 * Declares an empty Profile class with no members or behavior.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing
{
	public class Profile
	{
	}
}
