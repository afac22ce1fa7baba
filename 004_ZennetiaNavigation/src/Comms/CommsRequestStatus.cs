/*
 * Lifecycle states of a comms request, from Initialized through pause, resume, completion or
 * error.
 */
namespace Zennetia.Navigation.Comms
{
    public enum CommsRequestStatus
    {
        Initialized,
        Running,
        Cancelled,
        Complete,
        Pausing,
        Resuming,
        Paused,
        Error,
        Invalid
    }
}
