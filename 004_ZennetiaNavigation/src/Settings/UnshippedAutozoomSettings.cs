/*
 * Builds a developer settings panel with two labelled text inputs for autozoom rules. The first is
 * a distance threshold below which the map zooms out to keep the next maneuver visible; the second
 * is the zoom level used otherwise, based on the road's speed limit. The constructor wraps the
 * stack from Init in an outer stack with no padding or spacing and sets it as the panel content.
 */
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedAutozoomSettings : SettingsPanel
    {
        public UnshippedAutozoomSettings(SettingsViewModel settings) : base(settings)
        {
            StackLayout mainStack = new StackLayout { Padding = 0, Spacing = 0 };
            mainStack.Children.Add(Init());
            Content = mainStack;
        }

        private StackLayout Init()
        {
            var thresholdOfManeuverVisiblilityLabel = BuildLabel($"Zoom out to make the maneuver visible while the distance to maneuver is lesser than (in meters)");
            // Default mode leaves the choice to the input's own default binding mode, and no
            // converter is supplied, unlike the numeric fields in the mapping panel.
            var thresholdOfManeuverVisiblilityInput = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.AutoZoomRuleDistanceThresholdToShowManeuver), mode: BindingMode.Default), Keyboard.Text);

            var zoomLevelBasedOnSpeedLabel = BuildLabel($"Otherwise, autozoom base on the speed limit of the road");
            var zoomLevelBasedOnSpeedInput = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.AutoZoomRuleZoomLevelOnSpeed), mode: BindingMode.Default), Keyboard.Text);           

            return new StackLayout
            {
                Children =
                        {
                            thresholdOfManeuverVisiblilityLabel,
                            thresholdOfManeuverVisiblilityInput,
                            zoomLevelBasedOnSpeedLabel,
                            zoomLevelBasedOnSpeedInput
                        }
            };
        }
    }
}
