/*
 * A local HTTP method enum where POST is 0 and the default, unlike RequestMethod.
 */
namespace Zennetia.Navigation.Comms
{
    public enum HttpMethod
    {
        POST,
        GET
    }
}
