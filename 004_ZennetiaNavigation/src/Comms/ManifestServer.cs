using System;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// The data server's manifests: a manifest is fetched from the address it is named by, and
    /// its text comes back as it is.
    /// </summary>
    public class ManifestServer
    {
        readonly ICommsLayer _commsLayer;

        public ManifestServer(ICommsLayer commsLayer)
        {
            _commsLayer = commsLayer;
        }

        public IManageable GetDataManifest(RequestAsyncCompletedEventHandler<string> completionHandler, string manifest, bool logErrors)
        {
            var uri = new Uri(manifest);
            return new Host(uri.GetLeftPart(UriPartial.Authority), _commsLayer).Get(completionHandler, uri.PathAndQuery);
        }

        class Host : Server
        {
            public Host(string address, ICommsLayer commsLayer) : base("Manifest", () => address, commsLayer)
            {
            }

            public IManageable Get(RequestAsyncCompletedEventHandler<string> completionHandler, string path) =>
                Start(completionHandler, HttpMethod.GET, path, read: text => text);
        }
    }
}
