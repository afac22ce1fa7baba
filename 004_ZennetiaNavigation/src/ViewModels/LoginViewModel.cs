using System;
using System.Linq;
using System.Windows.Input;
using Humanizer;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.DependencyInjection;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Properties;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;
using Xamarin.Forms;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Reports;
using Zennetia.Navigation.Notifications;
using Zennetia.Navigation.AppRequests;
using LanguageExt;
using Zennetia.Navigation.Colors;
using Application = Xamarin.Forms.Application;
using Zennetia.Navigation.Survey;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// View model, logic and state for the Login Page.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        #region Constructor

        public bool IsLoginPage { get; set; } = true;
        private IPreferenceService _prefService;
        private IPlatform _platform;
        private IEventBus _eventBus;
        private AuthRequest _authRequest;
        private readonly IInvoker _mainThreadInvoker;

        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="prefService"></param>
        /// <param name="threadInvoker"></param>
        /// <param name="platform"></param>
        /// <param name="eventBus"></param>
        public LoginViewModel(IPreferenceService prefService, IInvoker threadInvoker, IPlatform platform, IEventBus eventBus) : base()
        {
            _prefService = prefService;
            _platform = platform;
            _eventBus = eventBus;
            _mainThreadInvoker = threadInvoker;

            // Recomputes the login button factor string whenever the palette or login possibility
            // changes, so bindings keyed on LoginButtonStateFactors re-evaluate the button
            // colours.
            PropertyChanged += (sender, e) => UpdateProperty(e.PropertyName);

            // Only the server and username preference keys are relayed; other preference changes
            // do not touch the login page bindings.
            _prefService.OnPreferencesChangedEvent += (e, args) =>
            {
                if (Preferences.TdeServer.Equals(args.Key))
                {
                    OnPropertyChanged(nameof(TdeUrl));
                    OnPropertyChanged(nameof(TdeUrlVisible));
                }
                else if (Preferences.LoginUsername.Equals(args.Key))
                {
                    OnPropertyChanged(UsernamePropertyName);
                }
            };

            // Registering makes the [Handle] methods below receive LoginResult and
            // UserDiscoveryResult events; Dispose must be called to unregister, or the bus keeps
            // this instance alive and keeps delivering results to it.
            _eventBus.Register(this);
        }

        public void Dispose()
        {
            _eventBus.Unregister(this);
        }

        private void UpdateProperty(string propertyName)
        {
            if (propertyName == CurrentPalettePropertyName || propertyName == IsLoginPossiblePropertyName)
            {
                LoginButtonStateFactors = BuildLoginButtonStateFactorString();
            }
        }

        #endregion Constructor

        #region Bound Properties

        public const string UsernamePropertyName = nameof(Username);
        /// <summary>
        /// Seeded from the stored username input, so a returning driver sees the last typed name;
        /// the field initialiser runs before the constructor stores _prefService, hence the static
        /// Preferences call.
        /// </summary>
        private string _username = Preferences.Get<string>(Preferences.LoginUsername);

        /// <summary>
        /// The username bound to the login page.
        /// </summary>
        public string Username
        {
            get => _username;
            set
            {
                // Trim throws on null, so bindings must never push a null username; surrounding
                // spaces are dropped before the value is stored and compared.
                SetProperty(ref _username, value.Trim(), UsernamePropertyName);
                // Login possibility is re-derived after every edit so the button enables only once
                // both fields hold text.
                IsLoginPossible = GetIsLoginPossible(IsBusy);
            }
        }

        public const string PasswordPropertyName = nameof(Password);
        private string _password = string.Empty;

        /// <summary>
        /// The password bound to the login page.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value, PasswordPropertyName);
                IsLoginPossible = GetIsLoginPossible(IsBusy);
            }
        }

        public const string StatusPropertyName = nameof(Status);
        private string _status = string.Empty;

        /// <summary>
        /// Message text describing the last login error.
        /// </summary>
        public string Status
        {
            get => _status;
            set => SetProperty(ref _status, value, StatusPropertyName);
        }

        public const string StatusTitlePropertyName = nameof(StatusTitle);
        private string _statusTitle = string.Empty;

        /// <summary>
        /// Message title describing the last login error.
        /// </summary>
        public string StatusTitle
        {
            get => _statusTitle;
            set
            {
                SetProperty(ref _statusTitle, value, StatusTitlePropertyName);
                OnPropertyChanged(StatusTitlePropertyName);
            }
        }

        public const string LoadingMessagePropertyName = nameof(LoadingMessage);
        private string _loadingMessage = "zennetia/navigation";

        /// <summary>
        /// The message displayed whilst the app is busy with login.
        /// </summary>
        public string LoadingMessage
        {
            // The stored value is a translation key, not display text; it is translated on every
            // read, so the shown message follows the current locale.
            get => Platform.Translate(_loadingMessage);
            set => SetProperty(ref _loadingMessage, value, LoadingMessagePropertyName);
        }

        public const string IsBusyPropertyName = nameof(IsBusy);
        private bool _isBusy = false;

        /// <summary>
        /// Is the app busy with communications from the Login page.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Evaluated with the incoming value before _isBusy is stored, because
                // GetIsLoginPossible takes busy as an argument rather than reading the field.
                IsLoginPossible = GetIsLoginPossible(value);
                SetProperty(ref _isBusy, value, IsBusyPropertyName);
            }
        }

        public const string ShouldShowLoadingOverlayPropertyName = nameof(ShouldShowLoadingOverlay);
        private bool _shouldShowLoadingOverlay = false;

        /// <summary>
        /// Should the app show a loading overlay.
        /// </summary>
        public bool ShouldShowLoadingOverlay
        {
            get => _shouldShowLoadingOverlay;
            set => SetProperty(ref _shouldShowLoadingOverlay, value, ShouldShowLoadingOverlayPropertyName);
        }

        public const string IsLoginPossiblePropertyName = nameof(IsLoginPossible);
        private bool _isLoginPossible = true;

        /// <summary>
        /// Is an attempt to login currently possible?
        /// </summary>
        public bool IsLoginPossible
        {
            get => _isLoginPossible;
            set => SetProperty(ref _isLoginPossible, value, IsLoginPossiblePropertyName);
        }

        /// <summary>
        /// Gets wether the login page should be enabled.
        /// </summary>
        /// <param name="isBusy"></param>
        /// <returns></returns>
        private bool GetIsLoginPossible(bool isBusy)
        {
            // Username length counts after trimming, so a name of only spaces leaves login
            // impossible; Password is not trimmed, so a single space counts as entered.
            return Username.Length > 0 && Password.Length > 0 && !isBusy;
        }

        public const string LoginButtonStateFactorsPropertyName = nameof(LoginButtonStateFactors);
        private string _loginButtonStateFactors = string.Empty;

        /// <summary>
        /// The factors that combined determine the state of the login button 
        /// </summary>
        public string LoginButtonStateFactors
        {
            get => _loginButtonStateFactors;
            set => SetProperty(ref _loginButtonStateFactors, value, LoginButtonStateFactorsPropertyName);
        }

        /// <summary>
        /// Builds the factors determining the current state of the login button into a short string.
        /// </summary>
        /// <returns></returns>
        private string BuildLoginButtonStateFactorString()
        {
            string curColorMode = ColorPalette.CurrentMode.ToString();
            
            // Example: login possible in a mode whose name is Dark gives "EnabledDark"; the string
            // changes whenever either factor changes, which is what lets converters taking it as a
            // parameter refresh.
            return (_isLoginPossible ? "Enabled" : "Disabled") + curColorMode;
        }

        /// <summary>
        /// Gets the background color for the login button.
        /// </summary>
        /// <returns></returns>
        public Color GetButtonBackColor(string factors)
        {
            if (IsLoginPossible)
            {
                return CurrentPalette.LoginButtonBackgroundEnabled;
            }
            else
            {
                return CurrentPalette.LoginButtonBackgroundDisabled;
            }      
        }

        /// <summary>
        /// Gets the text color for the login button.
        /// </summary>
        /// <returns></returns>
        public Color GetButtonTextColor(string factors)
        {
            if (IsLoginPossible)
            {
                return CurrentPalette.LoginButtonTextEnabled;
            }
            else
            {
                return CurrentPalette.LoginButtonTextDisabled;
            }     
        }

        public void ResetPreference()
        {
             // The server is set before the reset so the preference change event fires for
             // TdeServer and the TdeUrl bindings refresh.
             _prefService.Set(Preferences.TdeServer, "api.zennetia.com");
             _prefService.ResetDefaults();   
        }
        public string TdeUrl
        {
            get=>_prefService.Get<string>(Preferences.TdeServer);
        }
        public bool TdeUrlVisible
        {
            // The server address is shown only when it is not a production server.
            get => !Types.TdeServerType.IsProduction(TdeUrl);
        }

        #endregion Bound Properties

        #region Methods

        /// <summary>
        /// Try to log the user in.
        /// </summary>
        public void Login()
        {
            // Guards against a second tap posting a duplicate auth request while one is still in
            // flight.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            LoadingMessage = "phrase/logging_in";
            _authRequest = new AuthRequest(Username, Password, this);
            _eventBus.Post(_authRequest);
        }

        /// <summary>
        /// The event handler for when a login request from the login page is completed.
        /// Will show user information based on the result.
        /// </summary>
        /// <param name="result"></param>
        [Handle]
        public void OnLoginRequestCompleted(LoginResult result)
        {
            // Ignore if this is a request from change user or settings page.
            if (result.AuthRequest is AuthRequestOTDriver) { return; }

            // Result handlers may be invoked off the UI thread; property setters feeding bindings
            // and page pushes are marshalled to the main thread.
            _mainThreadInvoker.Run(() =>
            {
                switch (result.ResultType)
                {
                    case LoginResultType.Failed:
                        // If the login was failed because the password is incorrect 
                        // or criteria for login was not met, show the user an alert.
                        if (result.AuthRequest.Requester == this ||
                            result.AuthRequest.Requester is LoginRegionPage)
                        {
                            StatusTitle = result.ErrorMessageTitle;
                            Status = result.FullMessage;
                        }
                        // If the login was failed because of an token refresh failure, 
                        // show an alert that will mean the app currently can't update routes.
                        else if (result.AuthRequest.Requester is AppRequestManager)
                        {
                            _eventBus.Post(new AlertUser(result.ErrorMessageTitle, result.FullMessage));
                        }

                        // Busy is cleared for every failure, whichever requester caused it, so the
                        // login button re-enables; a failure from another requester still resets
                        // this page's state.
                        IsBusy = false;
                        ShouldShowLoadingOverlay = false;
                        break;
                    // Busy is left set on success, so the login page stays disabled while the app
                    // is entered.
                    case LoginResultType.Succeeded: EnterApp(); break;
                    default: break;
                }
            }, severity: LogSeverity.Warning);
        }

        /// <summary>
        /// The event handler for when a user discovery is complete.
        /// When multiple server locations are returned, show the user a page to allow them to select one.
        /// </summary>
        /// <param name="userDiscoveryResult"></param>
        [Handle]
        public void OnUserDiscoveryCompleted(UserDiscoveryResult userDiscoveryResult)
        {
            // A single location needs no choice, so the region page is pushed only for two or more
            // locations; a null result or null list is ignored.
            if (userDiscoveryResult != null && userDiscoveryResult.Locations != null && userDiscoveryResult.Locations.Length > 1 )
            {
                _mainThreadInvoker.Run(() =>
                {
                    App.PushPage(new LoginRegionPage(this, _eventBus, _mainThreadInvoker, userDiscoveryResult));
                }, severity: LogSeverity.Warning);
            }
        }

        /// <summary>
        /// Enter the app.
        /// </summary>
        void EnterApp()
        {
            Status = String.Empty;
            App.EnterApp();
        }
        #endregion Methods

        #region Bindable Properties

        public const string DalradexGlobalNavigationLogoPropertyName = nameof(DalradexGlobalNavigationLogo);
        private ImageSource _dalradexGlobalNavigationLogo;

        /// <summary>
        /// The dalradex global navigation branded image.
        /// </summary>
        public ImageSource DalradexGlobalNavigationLogo
        {
            get => _dalradexGlobalNavigationLogo;
            set => SetProperty(ref _dalradexGlobalNavigationLogo, value, DalradexGlobalNavigationLogoPropertyName);
        }

        #endregion Bindable Properties
    }
}
