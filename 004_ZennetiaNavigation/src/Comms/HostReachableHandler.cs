/*
 * Callback that receives a server, for host reachability notifications.
 */
namespace Zennetia.Navigation.Comms
{
    public delegate void HostReachableHandler(IServer host);
}
