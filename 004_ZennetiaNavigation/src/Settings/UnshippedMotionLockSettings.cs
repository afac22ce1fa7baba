/*
 * Builds a developer panel with a single Motion Lock Level row that opens a selection page on
 * demand. The row shows the view model's friendly name for the current level. Choosing an entry on
 * the pushed page writes the new MotionLockLevel back to the view model.
 */
using System.Reactive.Linq;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedMotionLockSettings : SettingsPanel
    {
        public UnshippedMotionLockSettings(SettingsViewModel settings) : base(settings)
        {
            var mainStack = new StackLayout { Padding = 0, Spacing = 0 };
            mainStack.Children.Add(Init());
            Content = mainStack;
        }

        private StackLayout Init()
        {
            // The anonymous delegate defers page creation to CreateMotionLockLevelSelector, so no
            // selector page exists until SettingSelector invokes it.
            var motionLockLevel = new SettingSelector("Motion Lock Level", _settings.MotionLockLevelFriendlyName,
                                                      _settings, delegate
                                                      {
                                                          CreateMotionLockLevelSelector();
                                                      },
                                                      "Settings.DeveloperSettings.MotionLockLevel");

            StackLayout stackLayout = new StackLayout { Children = { motionLockLevel } };
            return stackLayout;
        }

        private void CreateMotionLockLevelSelector()
        {
            // Each call builds and pushes a fresh SelectorPage typed on MotionLockLevel, passing
            // the current level. Its callback assigns the chosen value straight to
            // _settings.MotionLockLevel.
            App.PushPage(
                    SelectorPage<MotionLockLevel>.CreateSelector(_settings, "Motion Lock Level", _settings.MotionLockLevel,
                                                                 delegate(MotionLockLevel dm)
                                                                 {
                                                                     _settings.MotionLockLevel = dm;
                                                                 }, null, null,
                                                                 "Settings.DeveloperSettings.MotionLockLevel")
                        );
        }
    }
}
