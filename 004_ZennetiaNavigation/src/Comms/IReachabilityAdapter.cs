/*
 * Checks general internet availability and whether a named host is reachable.
 */
namespace Zennetia.Navigation.Comms
{
    public interface IReachabilityAdapter
    {
        bool IsInternetAvailable();
        bool IsHostReachable(string hostName);
    }
}
