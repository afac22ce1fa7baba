/*
 * Builds the panel for choosing the TDE server: a selector for the server type, a text entry for
 * the server address that is editable only when the type is Custom, and an entry for the token
 * expiry in hours. Init records the server address as it was when the panel opened. OnClose
 * compares that record with the current value, ignoring case. If they differ, it resets all
 * preferences to defaults, puts the new address back, sets the custom-server flag, and shows an
 * alert whose button logs the user out. Choosing a type through the selector page updates
 * ServerType and immediately re-applies the address entry's enabled state.
 */
using Acr.UserDialogs;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation.Settings
{
    using System;
    using ViewModels;
    using Xamarin.Forms;

    public class UnshippedTDEServerSettings : SettingsPanel
    {
        /// <summary>
        /// Assigned in Init; EnableTdeCustomInput checks it for null, so calls made before Init has
        /// run change nothing.
        /// </summary>
        TextEntry _tdeServerInput;
        /// <summary>
        /// The address captured when the panel was built; OnClose compares against it to decide
        /// whether to reset and log out.
        /// </summary>
        private string _originalTdeServer;


        public UnshippedTDEServerSettings(SettingsViewModel settings) : base(settings)
        {
            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };
        }

        private StackLayout Init()
        {
            // Taken before any edits, so a change made and then reverted (same text, ignoring
            // case) leads to no reset on close.
            _originalTdeServer = _settings.TdeServer;

            SettingSelector tdeServerTypeSelector = new SettingSelector("Select the TDE Server(Relogin required)",
                _settings.ServerTypeFriendly, _settings, TdeServer);

            LabelEx tdeServerLabel = BuildLabel("TDE Server at Start (may change at login)");
            _tdeServerInput = BuildCustomInputBox(new Binding("TdeServer"), Keyboard.Default);
            TextEntry tdeTokenExpiryValueInput =
                BuildCustomInputBox(_settings.BindingPropertyName("TokenExpiryInHours"), Keyboard.Default);

            StackLayout sl = new StackLayout
            {
                Children =
                {
                    BuildLabel("TDE Token Expiry in hours"),
                    tdeTokenExpiryValueInput
                },
            };

            // Must run after _tdeServerInput is assigned above; otherwise the null check skips it
            // and the entry keeps its default enabled state whatever the server type is.
            EnableTdeCustomInput();

            StackLayout layout = new StackLayout();
            layout.Children.Add(tdeServerTypeSelector);
            layout.Children.Add(tdeServerLabel);
            layout.Children.Add(_tdeServerInput);
            layout.Children.Add(sl);

            return layout;
        }

        public override void OnClose()
        {
            base.OnClose();
            // Compares ignoring case, so changing only letter case (for example "Host" to "host")
            // counts as unchanged and triggers neither the reset nor the logout.
            if (!_originalTdeServer.Equals(_settings.TdeServer, StringComparison.OrdinalIgnoreCase))
            {
                // Saved before ResetDefaults because the reset may overwrite TdeServer along with
                // the other preferences.
                var newTdeServer = _settings.TdeServer;

                //reset all custom values
                _settings.PreferenceService.ResetDefaults();
                // Set after the reset so that ResetDefaults cannot clear it.
                _settings.PreferenceService.ShouldUseCustomTDEServer = true;

                _settings.TdeServer = newTdeServer;
                // Only prompts; the logout itself happens when the user taps the alert's button.
                Logout();
            }
        }

        void TdeServer()
        {
            // Offers only the values in TdeServerType.CustomerTypes, with the current ServerType
            // passed as the page's current choice.
            App.PushPage(SelectorPage<TdeServerTypes>.CreateSelector(_settings, "TDE Server", _settings.ServerType,
                serverType =>
                {
                    _settings.ServerType = serverType;
                    // Re-applies the enabled state at once, so picking Custom unlocks the address
                    // entry and picking any other type locks it.
                    EnableTdeCustomInput();
                }, TdeServerType.CustomerTypes));
        }

        void EnableTdeCustomInput()
        {
            if (_tdeServerInput != null)
                if (_settings.ServerType == TdeServerTypes.Custom)
                    _tdeServerInput.IsEnabled = true;
                else
                    _tdeServerInput.IsEnabled = false;
        }

        /// <summary>
        /// The alert has a single button, and App.Logout runs only through its OnAction.
        /// </summary>
        private void Logout()
        {
            var alertConfig = new AlertConfig
            {
                OkText = "Logout",
                Title = "The settings has been reset and the new TDE URL has been applied. Now re-login to load the proper settings.",
                OnAction = () => { App.Logout(); }
            };

            UserDialogs.Instance.Alert(alertConfig);
        }
    }
}
