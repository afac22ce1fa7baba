using System;
using System.Globalization;
using System.Threading.Tasks;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.AuthServices
{
    /// <summary>
    /// Answers the sign-in requests posted on the event bus (AuthRequest): finds where the user is
    /// known (several locations: a UserDiscoveryResult lets the driver choose), signs in at the
    /// fleet back office, keeps the token in the preferences and answers with a LoginResult. After
    /// a sign-in the driver's settings are synchronised.
    /// </summary>
    public class AuthService : IAuthService
    {
        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        readonly TdeServer _tde;
        readonly IFleetPlatformAuthService _fleetAuth;
        readonly IUserDiscoveryService _discovery;
        bool _isStarted;

        public AuthService(IEventBus eventBus, IPreferenceService preferences, TdeServer tde,
            IFleetPlatformAuthService fleetAuth, IUserDiscoveryService discovery)
        {
            _eventBus = eventBus;
            _preferences = preferences;
            _tde = tde;
            _fleetAuth = fleetAuth;
            _discovery = discovery;
        }

        public void Start()
        {
            _eventBus.Register(this);
            _isStarted = true;
        }

        public void Stop()
        {
            _eventBus.Unregister(this);
            _isStarted = false;
        }

        public void Dispose() => Stop();

        public bool IsStarted() => _isStarted;

        /// <summary>A fleet token can't be refreshed without the password: the driver signs in again.</summary>
        public bool CanAutoRefreshTDEToken() => false;

        [Handle]
        public void OnAuthRequest(AuthRequest request)
        {
            // The OT driver sign-in (change user) goes to the OT platform, which is not part of
            // this build.
            if (request is AuthRequestOTDriver) return;
            Task.Run(() => Authenticate(request));
        }

        void Authenticate(AuthRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Username) || string.IsNullOrWhiteSpace(request.Password))
            {
                Fail(request, "login/error/empty");
                return;
            }

            var region = request.Region;
            if (region == null)
            {
                UserDiscoveryResult discovery;
                try
                {
                    discovery = _discovery.DiscoverUser(request.Username);
                }
                catch (Exception e)
                {
                    Logger.Log($"User discovery failed: {e.Message}");
                    Fail(request, e is CommsRequestException c && !c.IsConnectionFailure ? "login/error/failed" : "login/error/no_connection");
                    return;
                }
                if (discovery.Locations.Length > 1)
                {
                    // The region page takes over; its choice comes back as a new AuthRequest.
                    _eventBus.Post(discovery);
                    return;
                }
                if (discovery.Locations.Length == 1) region = discovery.Locations[0];
            }

            _tde.Region = region;
            var result = _fleetAuth.Login(request.Username, request.Password, _preferences.TokenExpiryInHours,
                string.Equals(request.Username, _preferences.DriverUsername, StringComparison.OrdinalIgnoreCase));
            if (!result.Succeeded)
            {
                Logger.Log($"Sign-in of {request.Username} failed: {result.Error.Message}");
                var error = result.Error as CommsRequestException;
                Fail(request, error == null ? "login/error/failed"
                    : error.Error == CommsRequestError.Unauthorized ? "login/error/wrong_credentials"
                    : error.IsConnectionFailure ? "login/error/no_connection" : "login/error/failed");
                return;
            }

            _preferences.LoginToken = result.Token;
            Preferences.Set(Preferences.TokenExpiry, result.TokenExpiry.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            Preferences.Set(Preferences.LoginUsername, request.Username);
            _preferences.AccountType = Platform.Fleet;
            Logger.Log($"{request.Username} signed in.");
            _eventBus.Post(new LoginResult(request, LoginResultType.Succeeded));
            _eventBus.Post(new SyncDriverSettingRequest(SyncDriverSettingRequest.SettingsType.All));
        }

        void Fail(AuthRequest request, string messageKey)
        {
            _eventBus.Post(new LoginResult(request, LoginResultType.Failed,
                Zennetia.Navigation.Platform.Translate("login/error/title"), Zennetia.Navigation.Platform.Translate(messageKey)));
        }
    }
}
