/*
 * Resolves a username into a discovery result.
 */
namespace Zennetia.Navigation.AuthServices
{
    public interface IUserDiscoveryService
    {
        UserDiscoveryResult DiscoverUser(string username);
    }
}
