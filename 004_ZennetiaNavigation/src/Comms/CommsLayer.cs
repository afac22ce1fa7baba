using System;
using System.Collections.Concurrent;
using System.Globalization;
using Zennetia.Navigation.Comms.Event;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// The app's connection to its servers: the back office (TDE) and NavMon, reached at the
    /// addresses the preferences hold. Starts requests, and sends the requests posted on the event
    /// bus (ISendToServer), posting each one's answer back as its reply, or a RequestFailed that
    /// ends the request at once when the answer failed.
    /// </summary>
    public class CommsLayer : ICommsLayer
    {
        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        readonly ConcurrentDictionary<string, IServer> _servers = new ConcurrentDictionary<string, IServer>();

        /// <summary>The comms layer of the running app.</summary>
        public static CommsLayer Instance { get; private set; }

        public CommsLayer(IEventBus eventBus, IPreferenceService preferences)
        {
            _eventBus = eventBus;
            _preferences = preferences;
            Tde = new TdeServer(() => _preferences.TdeServer, this, preferences);
            NavMon = new NavMonServer(preferences, () => Tde.Authorization, this);
            Manifest = new ManifestServer(this);
            _servers[Tde.Name] = Tde;
            _servers[NavMon.Name] = NavMon;
            RestoreLogin();
            // Signing out (the stored token cleared) ends the back office's authorization.
            _preferences.OnPreferencesChangedEvent += (sender, args) =>
            {
                if (args.Key == Preferences.LoginToken && string.IsNullOrEmpty(_preferences.LoginToken)) Tde.Authorization = null;
            };
            _eventBus.Register(this);
        }

        /// <summary>Creates the app's comms layer and makes it the Instance.</summary>
        public static CommsLayer Start(IEventBus eventBus, IPreferenceService preferences)
        {
            Instance?._eventBus.Unregister(Instance);
            Instance = new CommsLayer(eventBus, preferences);
            return Instance;
        }

        public TdeServer Tde { get; }

        public NavMonServer NavMon { get; }

        public ManifestServer Manifest { get; }

        public void StartRequest(ICommsRequest req, bool isHighestPriority = false)
        {
            req.RequestAsync();
        }

        public IServer GetServer(string v)
        {
            return v != null && _servers.TryGetValue(v, out var server) ? server : null;
        }

        public void ResetTdeServer(string tdeAddress)
        {
            _preferences.TdeServer = tdeAddress;
            Tde.Authorization = null;
        }

        public ITdeServer GetTde() => Tde;

        /// <summary>The stored sign-in, if any, authorizes the back office's requests.</summary>
        void RestoreLogin()
        {
            var token = _preferences.LoginToken;
            if (string.IsNullOrEmpty(token)) return;
            DateTime.TryParse(Preferences.Get<string>(Preferences.TokenExpiry), CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out var expiry);
            Tde.Authorization = new Authorization(token, expiry);
        }

        [Handle]
        public void SendToServer(ISendToServer request)
        {
            var envelope = request.Envelope;
            var restRequest = new RestApiRequest(envelope.ServerName, this, envelope.ResourcePath,
                envelope.RequestMethod == RequestMethod.Post ? HttpMethod.POST : HttpMethod.GET,
                envelope.Parameters, envelope.RequestMethod == RequestMethod.Post ? request.Serialize() : null);
            new RestApiClient().Request(restRequest, response =>
            {
                if (response.Error != null || response.IsCancelled)
                {
                    Logger.Log($"{request.GetType().Name} was not answered: {response.Error?.Message ?? "cancelled"}");
                    _eventBus.Post(new RequestFailed(request, response.Error ?? new OperationCanceledException()));
                    return;
                }
                object reply;
                try
                {
                    reply = request.DeserializeResponse(response.Json);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, LogSeverity.Warning, $"The answer to {request.GetType().Name} could not be read.");
                    _eventBus.Post(new RequestFailed(request, e));
                    return;
                }
                if (reply != null) _eventBus.Post(reply);
            });
        }
    }
}
