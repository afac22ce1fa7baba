/*
 * Three server names used by the event comms code.
 */
namespace Zennetia.Navigation.Comms.Event
{
    public enum ServerName
    {
        NavMon,
        Glympse,
        TDE
    }
}
