/*
 * REST client with a callback overload and an overload that returns the response directly.
 */
using System;

namespace Zennetia.Navigation.Comms
{
    public interface IRestApiClient
    {
        void Request(RestApiRequest request, Action<RestApiResponse> completionHandler);

        RestApiResponse Request(RestApiRequest request);
    }
}
