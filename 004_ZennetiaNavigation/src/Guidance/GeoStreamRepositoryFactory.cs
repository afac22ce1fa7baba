/*
 * Builds the concrete GeoStreamRepository from a proxy's current token and tile URL, within a time
 * limit. Create runs CreateCore through the synchronous timeout helper. CreateCore uses cookie
 * authentication with a single server and turns the repository's invalid-token notification into a
 * plain token-string callback.
 */
using System;
using Zennetia.GeoBase.Repositories;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Guidance
{
    public class GeoStreamRepositoryFactory : IGeoStreamRepositoryFactory
    {
        /// <summary>
        /// Five-second limit passed to the timeout helper on every Create call.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private readonly IEventBus _eventBus;
        private readonly ISynchronousTimeout _timeoutHelper;

        public GeoStreamRepositoryFactory(IEventBus eventBus, ISynchronousTimeout timeoutHelper)
        {
            _eventBus = eventBus;
            _timeoutHelper = timeoutHelper;
        }

        /// <inheritdoc />
        public object Create(IGeoStreamRepository proxy, Action<string> invalidTokenCallback)
        {
            return _timeoutHelper.ExecuteWithTimeout(
                () => CreateCore(proxy, invalidTokenCallback), Timeout, "Creating GeostreamRepository");
        }

        private object CreateCore(IGeoStreamRepository proxy, Action<string> invalidTokenCallback)
        {
            var token = proxy.AuthToken;
            var urls = new[] { proxy.Url };
            // The callback receives the repository instance, so its AuthToken is forwarded and the
            // caller can compare it with the token it currently holds.
            var repository = new GeoStreamRepository(
                authToken: token,
                authMode: GeoStreamRepository.AuthenticationMode.Cookie,
                invalidTokenCallback: r => invalidTokenCallback(r.AuthToken),
                servers: urls);
            return repository;
        }
    }
}
