/*
 * Describes a server: settable authorization, base and full URLs, a name, extra headers and query
 * parameters, and the resource path used for send-to-server requests.
 */
using System.Collections.Immutable;
using Zennetia.Navigation.Comms.Headers;

namespace Zennetia.Navigation.Comms
{
    public interface IServer
    {
        Authorization Authorization { get; set; }
        string BaseUrl { get; }
        string Url { get; }
        string Name { get; }
        
        ImmutableList<Header> AdditionalHeaders();
        ImmutableDictionary<string, string> AdditionalQueryParameters();
        string SendToServerResourcePath { get; }
    }
}
