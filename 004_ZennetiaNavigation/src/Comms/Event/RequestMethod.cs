/*
 * Method choice for event requests; Get is 0 and the default.
 */
namespace Zennetia.Navigation.Comms.Event
{
    public enum RequestMethod
    {
        Get,
        Post
    }
}
