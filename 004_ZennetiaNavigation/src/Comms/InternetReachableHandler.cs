/*
 * Parameterless callback for internet reachability notifications.
 */
namespace Zennetia.Navigation.Comms
{
    public delegate void InternetReachableHandler();
}
