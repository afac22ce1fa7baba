/*
 * Looks up the site for one customer location id by sending a GET "execute" request to the TDE
 * server through a REST client, then blocking the calling thread until the response callback has
 * run. The callback turns the response JSON into an ISite or records an error. Both outcomes come
 * back together in a CustomLocationSearchResult, so the method itself reports failures in the
 * result rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Comms.Event;
using Zennetia.Navigation.LocationSearch;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Navigation.CustomerLocationSearch
{
    public class CustomLocationSearcher : ICustomLocationSearcher
    {
        private readonly ICommsLayer _commsLayer;
        private Func<IRestApiClient> _funcRestApiClient;

        public CustomLocationSearcher(ICommsLayer commsLayer,Func<IRestApiClient> funcRestApiClient)
        {
            _commsLayer = commsLayer;
            _funcRestApiClient = funcRestApiClient;
        }

        public CustomLocationSearchResult Search(string customerLocationID)
        {
            var serverName = ServerName.TDE;
            // If the comms layer has no server under the TDE name, no request is sent and the
            // result carries only an explanatory exception.
            if (_commsLayer.GetServer(serverName.ToString()) == null)
            {
                return new CustomLocationSearchResult(null,new Exception($"Server '{ServerName.TDE}' is not found, probably the server has not been initialized yet."));
            }

            // A new client is taken from the factory on every call.
            var restApiClient = _funcRestApiClient();

            // The event starts unsignalled, so WaitOne below blocks until the callback calls Set.
            var signal = new AutoResetEvent(false);
            ISite site = null;
            Exception error = null;

            Action<RestApiResponse> onResponse = response =>
            {
                error = response.Error;

                // JSON is parsed only when there is no error, the response was not cancelled and
                // the body is not blank; otherwise site stays null.
                if (error == null && response != null &&
                    !response.IsCancelled && !String.IsNullOrWhiteSpace(response.Json))
                {
                    try
                    {
                        site = Zennetia.Sites.Core.Serialization.SiteSerializer.FromJson(response.Json);
                    }
                   catch (Exception e)
                    {
                        // A parse failure is captured into the result instead of escaping on the
                        // callback thread.
                        error = e;
                    }

                }

                // Set is reached on every path through the callback, including a parse failure, so
                // the waiting caller is released.
                signal.Set();
            };

            var parameters = new Dictionary<string, string>
            {
                {"template","Nav_Site_Retrieve"},
                {"CustLocId",customerLocationID}
            };

            var request = new RestApiRequest(ServerName.TDE, _commsLayer, "execute", HttpMethod.GET, parameters, "");
            restApiClient.Request(request, onResponse);
            // Site and error are captured locals written by the callback, and they are read only
            // after this wait returns.
            signal.WaitOne();

            return new CustomLocationSearchResult(site,error);
        }
    }

    /// <summary>
    /// Either property may be null; a cancelled response with no error leaves both null.
    /// </summary>
    public class CustomLocationSearchResult
    {
        public ISite Site { get; set; }

        public Exception Error { get; set; }

        public CustomLocationSearchResult(ISite site, Exception error)
        {
            this.Site = site;
            this.Error = error;
        }
    }
}
