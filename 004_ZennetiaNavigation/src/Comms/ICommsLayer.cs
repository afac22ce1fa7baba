/*
 * Starts requests, optionally at highest priority, looks up servers by string, and resets or
 * returns the Tde server.
 */
namespace Zennetia.Navigation.Comms
{
    public interface ICommsLayer
    {
        void StartRequest(ICommsRequest req, bool isHighestPriority = false);
        IServer GetServer(string v);
        void ResetTdeServer(string tdeAddress);
        ITdeServer GetTde();
    }
}
