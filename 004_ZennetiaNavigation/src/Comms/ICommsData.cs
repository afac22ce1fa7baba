/*
 * Anything that can serialize itself to a string for sending.
 */
namespace Zennetia.Navigation.Comms
{
    public interface ICommsData
    {
        string Serialize();
    }
}
