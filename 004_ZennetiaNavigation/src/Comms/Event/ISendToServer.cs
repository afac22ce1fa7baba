/*
 * A serializable event-bus request that carries an envelope and can deserialize its server's JSON
 * response.
 */
using Zennetia.Navigation.Event;

namespace Zennetia.Navigation.Comms.Event
{
    public interface ISendToServer : ICommsData, EventBusRequest
    {
        object DeserializeResponse(string json);

        Envelope Envelope { get; }
    }
}
