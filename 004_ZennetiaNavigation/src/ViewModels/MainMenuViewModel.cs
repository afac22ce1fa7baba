using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Zennetia.Navigation.AppRequests;
using Zennetia.Navigation.DependencyInjection;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Properties;
using Zennetia.Navigation.Reports;
using Zennetia.Navigation.Transitions;
using Zennetia.Navigation.Types;
using Xamarin.Forms;

namespace Zennetia.Navigation.ViewModels
{
    public class MainMenuViewModel : BaseViewModel
    {
        const string NotAvailableString = "phrase/not_available";

        private readonly IPreferenceService _preferenceService;
        private readonly IIntent _intent;
        public MainMenuViewModel(IPreferenceService preference, IIntent intent)
        {
            _preferenceService = preference;
            _intent = intent;
        }

        /// <summary>
        /// Initialises the main menu view model.
        /// </summary>
        public void Init()
        {
            // Subscribed on each Init call and never removed; calling Init more than once makes
            // each preference change be handled once per call.
            _preferenceService.OnPreferencesChangedEvent += HandlePreferencesChanged;
            _displayDataManifestPage = _preferenceService.Get<bool>(Preferences.DisplayDataManifestPage);

            Email = FetchEmail();
            PhoneNumber = FetchPhoneNumber();
            FullName = FetchFullName();
            // Initials and the fields above are read once here; later updates arrive only through
            // HandlePreferencesChanged.
            BuildDriverInitials();
        }

        /// <summary>
        /// Handles updates to the preferences before updating anything on the view.
        /// </summary>
        private void HandlePreferencesChanged(object sender, PreferenceChangedEventArgs e)
        {
            var prefKey = e.Key;

            // Any name-related key rebuilds both initials and full name, since both fall back
            // through first name, surname, nickname and username.
            if (string.Equals(prefKey, Preferences.DriverFirstName, StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(prefKey, Preferences.DriverSurname, StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(prefKey, Preferences.DriverNickname, StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(prefKey, Preferences.DriverUsername, StringComparison.CurrentCultureIgnoreCase))
            {
                BuildDriverInitials();
                FullName = FetchFullName();
            }
            else if (string.Equals(prefKey, Preferences.DriverImagePath, StringComparison.CurrentCultureIgnoreCase)
                && File.Exists(_preferenceService.Get<string>(Preferences.DriverImagePath)))
            {
                AvatarImageSource = ImageSource.FromFile(_preferenceService.Get<string>(Preferences.DriverImagePath));
            }
            else if (string.Equals(prefKey, Preferences.DisplayDataManifestPage, StringComparison.CurrentCultureIgnoreCase))
            {
                DisplayDataManifestPage = _preferenceService.Get<bool>(Preferences.DisplayDataManifestPage);
            }
            else if (string.Equals(prefKey, Preferences.DriverMobilePhone, StringComparison.CurrentCultureIgnoreCase))
            {
                PhoneNumber = FetchPhoneNumber();
            }
            else if (string.Equals(prefKey, Preferences.DriverEmail, StringComparison.CurrentCultureIgnoreCase))
            {
                Email = FetchEmail();
            }
            else if (string.Equals(prefKey, Preferences.LocaleType, StringComparison.CurrentCultureIgnoreCase))
            {
                Locale = _preferenceService.LocaleType;

                // We need to update to the new locale when user changes language from the menu for instance
                Platform.SetLocale(_preferenceService.LocaleType);

                // Phone and email are refetched because their fallback text is translated and must
                // follow the new locale.
                PhoneNumber = FetchPhoneNumber();
                Email = FetchEmail();
            }
        }

        /// <summary>
        /// Checks if Integrated App is installed and updates it if it is.
        /// </summary>
        public void UpdateIntegratedAppStatus()
        {
            if (_intent != null)
            {
                // check if any app it is installed               
                _appInfoIntegratedApp = AppIntegrator.GetAppInfoIntegratedApp();
                if (_appInfoIntegratedApp != null)
                {
                    // if autotest it is always installed
                    IsAppInstalled = AppIntegrator.IsAutoTestMode() || _intent.IsInstalled(_appInfoIntegratedApp);
                    if (IsAppInstalled)
                    {
                        AppMenuDisplayName = Platform.Translate(_appInfoIntegratedApp.AppMenuDisplayPhrase);
                        return;
                    }
                }
            }

            // Reached when there is no intent, no integrated app info, or the app is not
            // installed, so the menu item is hidden with an empty name.
            IsAppInstalled = false;
            AppMenuDisplayName = string.Empty;
        }

        /// <summary>
        /// Updates the invalidate flip signal property
        /// </summary>
        public void UpdateInvalidateFlipSignal()
        {
            // Only the change matters, not the value; toggling forces bound controls to
            // invalidate.
            InvalidateFlipSignal = !InvalidateFlipSignal;
        }

        #region Properties

        private bool _displayDataManifestPage;
        /// <summary>
        /// Should the data manifest page be shown or not.
        /// </summary>
        public bool DisplayDataManifestPage
        {
            get => _displayDataManifestPage;
            set => SetProperty(ref _displayDataManifestPage, value, nameof(DisplayDataManifestPage));
        }

        private bool _invalidateFlipSignal;
        /// <summary>
        /// Reference variable to force an invalidation on the front of my flip items control.
        /// </summary>
        public bool InvalidateFlipSignal
        {
            get => _invalidateFlipSignal;
            set => SetProperty(ref _invalidateFlipSignal, value, nameof(InvalidateFlipSignal));
        }

        /// <summary>
        /// The driver initials - made from the Drivers First name and Surname.
        /// </summary>
        string _driverInitials = string.Empty;
        /// <summary>
        /// The <see cref="FullName"/> based of FirstName and Surname, fallback to nickname or username.
        /// </summary>
        private string _fullName;
        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value, nameof(FullName));
        }

        /// <summary>
        /// The driver initials build from First Name and Surname.
        /// </summary>
        public string DriverInitials
        {
            get => _driverInitials;
            set => SetProperty(ref _driverInitials, value, nameof(DriverInitials));
        }

        /// <summary>
        /// Builds the driver initials.
        /// </summary>
        public void BuildDriverInitials()
        {
            var firstName = _preferenceService.Get<string>(Preferences.DriverFirstName);
            var surname = _preferenceService.Get<string>(Preferences.DriverSurname);
            if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(surname))
            {
                // Example: "anna" and "smith" give "AS"; only the first character of each is used.
                DriverInitials = $"{firstName[0]}{surname[0]}".ToUpper();
                return;
            }

            if (!string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(surname))
            {
                // With only one of the two names set, a single initial is taken from whichever is
                // present.
                DriverInitials = $"{(!string.IsNullOrEmpty(firstName) ? firstName[0] : surname[0])}".ToUpper();
                return;
            }

            var nickName = _preferenceService.Get<string>(Preferences.DriverNickname);
            if (string.IsNullOrEmpty(nickName))
            {
                nickName = _preferenceService.Get<string>(Preferences.DriverUsername);
            }

            // Falls back to nickname, then username; empty when none is set.
            DriverInitials = !string.IsNullOrEmpty(nickName) ? $"{nickName[0]}".ToUpper() : string.Empty;
        }

        private bool _isAppInstalled;
        /// <summary>
        /// Determines wether an integrated app is installed.
        /// </summary>
        public bool IsAppInstalled
        {
            get => _isAppInstalled;
            set
            {
                SetProperty(ref _isAppInstalled, value, nameof(IsAppInstalled));
                // The menu item visibility always mirrors installation state.
                ShouldIntegratedAppMenuItemShow = value;
            }
        }

        /// <summary>
        /// Fetches the drivers full name from preferences.
        /// </summary>
        /// <returns></returns>
        private string FetchFullName()
        {
            // Concatenating with a space means a missing first name or surname leaves a leading or
            // trailing space, and both missing gives " ", which the whitespace check below
            // catches.
            var fullName = _preferenceService.Get<string>(Preferences.DriverFirstName) + " " +
                _preferenceService.Get<string>(Preferences.DriverSurname);

            // if there is no name - try nickname first, fallback to username
            if (string.IsNullOrWhiteSpace(fullName))
            {
                // Nickname wins over username when present; if both are empty the result is
                // whatever username holds.
                fullName = string.IsNullOrEmpty(_preferenceService.Get<string>(Preferences.DriverNickname)) ?
                             _preferenceService.Get<string>(Preferences.DriverUsername) :
                             _preferenceService.Get<string>(Preferences.DriverNickname);
            }

            return fullName;
        }

        private string _email;
        /// <summary>
        /// Email Property, Fetches the drivers email from preferences.
        /// </summary>
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value, nameof(Email));
        }

        /// <summary>
        /// Fetches the drivers email from preferences.
        /// </summary>
        /// <returns></returns>
        private string FetchEmail()
        {
            var driverEmail = _preferenceService.Get<string>(Preferences.DriverEmail);
            if (!string.IsNullOrEmpty(driverEmail))
            {
                return driverEmail;
            }

            // Email and phone never come back empty; absence shows the translated not-available
            // phrase instead.
            return Platform.Translate(NotAvailableString);
        }

        private string _phoneNumber;
        /// <summary>
        /// PhoneNumber Property, Fetches the drivers phone number from preferences.
        /// </summary>
        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value, nameof(PhoneNumber));
        }

        /// <summary>
        /// Fetches the drivers phone number from preferences.
        /// </summary>
        /// <returns></returns>
        private string FetchPhoneNumber()
        {
            var driverPhoneNumber = _preferenceService.Get<string>(Preferences.DriverMobilePhone);
            if (!string.IsNullOrEmpty(driverPhoneNumber))
            {
                return driverPhoneNumber;
            }

            return Platform.Translate(NotAvailableString);
        }

        private ImageSource _avatarImageSource;
        /// <summary>
        /// The image source of the Open Road Agent's avatar.
        /// </summary>
        public ImageSource AvatarImageSource
        {
            get => _avatarImageSource;
            set => SetProperty(ref _avatarImageSource, value, nameof(AvatarImageSource));
        }

        bool _shouldIntegratedAppMenuItemShow;
        /// <summary>
        /// Should the integrated app menu item be shown.
        /// </summary>
        public bool ShouldIntegratedAppMenuItemShow
        {
            get => _shouldIntegratedAppMenuItemShow;
            set => SetProperty(ref _shouldIntegratedAppMenuItemShow, value, nameof(ShouldIntegratedAppMenuItemShow));
        }

        Zennetia.Navigation.AppRequests.AppInfo _appInfoIntegratedApp;
        /// <summary>
        /// The authorized integrated app info.
        /// </summary>
        public Zennetia.Navigation.AppRequests.AppInfo AppInfoIntegratedApp
        {
            get => _appInfoIntegratedApp;
        }

        string _appMenuDisplayName = string.Empty;
        public string AppMenuDisplayName
        {
            get => _appMenuDisplayName;
            set
            {
                SetProperty(ref _appMenuDisplayName, value, nameof(AppMenuDisplayName));
                // This raises a change notification named after the display name value itself.
                OnPropertyChanged(AppMenuDisplayName);
            }
        }

        #endregion
    }
}
