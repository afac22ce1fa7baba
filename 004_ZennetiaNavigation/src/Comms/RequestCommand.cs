/*
 * Commands that drive a request: start, pause, resume, complete, cancel, error.
 */
namespace Zennetia.Navigation.Comms
{
    public enum RequestCommand
    {
        Start,
        Pause,
        Resume,
        Complete,
        Cancel,
        Error
    }
}
