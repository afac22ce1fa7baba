using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>Developer panel for map data downloads: how they run and where the manifest is.</summary>
    internal class DataMgrSettings : SettingsPanel
    {
        public DataMgrSettings(SettingsViewModel settings) : base(settings)
        {
            // Rows bind by nameof, so renaming a SettingsViewModel property keeps these bindings
            // in step.
            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new SwitchPanel(settings, "settings/data/cellular", nameof(settings.AllowDataDownloadOverCellular),
                        "Settings.DataDownload.AllowCellular"),
                    new SwitchPanel(settings, "settings/data/background", nameof(settings.DataDownloadViaBackgroundService),
                        "Settings.DataDownload.BackgroundService"),
                    new SwitchPanel(settings, "settings/data/manifest_page", nameof(settings.DisplayDataManifestPage),
                        "Settings.DataDownload.DisplayManifestPage"),
                    BuildLabel("settings/data/manifest_path"),
                    BuildInputBox(nameof(settings.AwsDataManifestPath), Keyboard.Url, "Settings.DataDownload.ManifestPath"),
                }
            };
        }
    }
}
