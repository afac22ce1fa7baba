/*
 * Builds a settings panel with a switch tied to the view model's IsDummyHosEnabled property and a
 * labelled text input tied to HosExpireTime, stacked and set as the panel content. The view model
 * is the panel's binding context and is also passed to the switch.
 */
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Language;
using LanguageExt;
using Zennetia.Navigation.Commands.TelematicsSettingCommands;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Models;
using Zennetia.Navigation.Services.Interfaces;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Settings
{
    internal class HosSettings : SettingsPanel
    {
        public HosSettings(SettingsViewModel settings) : base(settings)
        {
            BindingContext = _settings;

            // Vertical gap between the two groups is scaled via UISizeManager, so it tracks the
            // screen's vertical scale.
            StackLayout stack = new StackLayout()
            {
                Padding = 0,
                Spacing = UISizeManager.ScaledY(14)
            };

            stack.Children.Add(
                new SwitchPanel(settings, "settings/hos/sim_clocks",
                nameof(settings.IsDummyHosEnabled), "Settings.HOSSettings.SimulateHOSClocks"));

            var hosExpirationLabel = BuildLabel("settings/hos/hos_expiration");
            var editHosExpiration = BuildInputBox(nameof(settings.HosExpireTime),
                Keyboard.Default, "Settings.HOSSettings.HOSExpiration");

            // The label and its input go into their own inner stack so they stay together as one
            // child of the outer stack, with the scaled gap only between groups.
            stack.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = {hosExpirationLabel, editHosExpiration}
                });

            Content = stack;
        }
    }
}
