/*
 * Settings panel for tuning road edits: how often they update, how many minutes they stay valid,
 * and the AWS S3 bucket URL and path for their manifest. Each setting is a label followed by an
 * input box from the base class's BuildLabel and BuildCustomInputBox helpers. Each box is bound to
 * the view model by property path.
 */
using Zennetia.Navigation.Controls;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedRoadEditsSettings : SettingsPanel
    {
        public UnshippedRoadEditsSettings(SettingsViewModel settings) : base(settings)
        {
            var contentStack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };

            Content = contentStack;
        }

        private StackLayout Init()
        {
            var roadEditsUpdateFrequencySecondsLabel = BuildLabel("Road Edits Update Frequency Seconds");
            // The two numeric settings use an explicit Binding with IntConverter, so the text
            // typed in the box is converted to and from an integer property. Keyboard.Numeric only
            // changes which on-screen keyboard is shown.
            var roadEditsUpdateFrequencySecondsInput = BuildCustomInputBox(
                new Binding("RoadEditsUpdateFrequency", BindingMode.Default, new IntConverter()), Keyboard.Numeric);
            var roadEditsExpirySecondsLabel = BuildLabel("Road Edits Expiry In Minutes");
            var roadEditsExpirySecondsInput = BuildCustomInputBox(
                new Binding("RoadEditExpiryMinutes", BindingMode.Default, new IntConverter()), Keyboard.Numeric);
            var roadEditsManifestDataAWSURLLabel = BuildLabel("Road Edits Manifest AWS S3 Bucket URL");
            // The string overload takes a property path plus a dotted identifier string.
            // Keyboard.Url offers a keyboard suited to typing URLs and paths.
            var roadEditsManifestDataAWSURLInput = BuildCustomInputBox("DataManifestServer", Keyboard.Url, "Settings.DeveloperSettings.RoadEdits.DataManifestServer");
            var roadEditsManifestDataPathLabel = BuildLabel("Road Edits Manifest AWS S3 Path");
            var roadEditsManifestDataPathInput = BuildCustomInputBox("RoadEditManifestPath", Keyboard.Url, "Settings.DeveloperSettings.RoadEdits.RoadEditManifestPath");
            var autoZoomSpeedLevelLabel = BuildLabel("Otherwise, autozoom base on the speed limit of the road");
            var autoZoomSpeedLevelInput = BuildCustomInputBox(
                new Binding("AutoZoomRuleZoomLevelOnSpeed"), Keyboard.Text);

            // Controls appear on screen in the order listed, each label directly above its input.
            var contentStack = new StackLayout()
            {
                Children =
                {
                    roadEditsUpdateFrequencySecondsLabel,
                    roadEditsUpdateFrequencySecondsInput,
                    roadEditsExpirySecondsLabel,
                    roadEditsExpirySecondsInput,
                    roadEditsManifestDataAWSURLLabel,
                    roadEditsManifestDataAWSURLInput,
                    roadEditsManifestDataPathLabel,
                    roadEditsManifestDataPathInput,
                }
            };

            return contentStack;
        }
    }
}
