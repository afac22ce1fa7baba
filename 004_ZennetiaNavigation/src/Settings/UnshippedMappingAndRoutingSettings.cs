/*
 * Builds the developer panel for mapping, routing, GPS, screen-lock and traffic options. Init
 * creates each control with a binding path named after a DeveloperSettings or SettingsViewModel
 * member, groups some controls with their labels, and stacks everything in a fixed display order.
 * The first child is a list generated at runtime by CreateAutoUnshippedSettingsView from
 * settings.UnshippedSettings(), where each entry's value type picks its control. Two labels take
 * platform-specific wording from GetDeviceSpecificTimerEventName, and several controls bind
 * IsEnabled or IsVisible to view-model flags so they react to other settings.
 */
using System;
using System.Reactive.Linq;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.UI.Converters;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedMappingAndRoutingSettings : SettingsPanel
    {
        /// <summary>
        /// Init builds the controls, and the result sits inside an outer stack with no padding or
        /// spacing that becomes the panel content. _settings, used throughout Init, is not declared
        /// in this class; it belongs to SettingsPanel.
        /// </summary>
        public UnshippedMappingAndRoutingSettings(SettingsViewModel settings) : base(settings)
        {
            var mainStack = new StackLayout { Padding = 0, Spacing = 0 };
            mainStack.Children.Add(Init());
            Content = mainStack;
        }
        private StackLayout Init()
        {
            // The string literal "IsAntiAliased" is the binding property name, while the other
            // switches use nameof, so renaming those properties is checked at compile time.
            SwitchPanel antaliasingMapOn = new SwitchPanel(_settings, "Enable Anti-aliasing (onboard map)", "IsAntiAliased");
            SwitchPanel showTrafficMapOff = new SwitchPanel(_settings, "Show Traffic Layer (offboard map)",
                                                            nameof(DeveloperSettings.IsMapTrafficLayerEnabled), "Settings.DeveloperSettings.ShowTrafficLayer");
            // The traffic layer switch is greyed out whenever ShouldEnableOffboard is false in its
            // binding context.
            showTrafficMapOff.SetBinding(IsEnabledProperty, nameof(SettingsViewModel.ShouldEnableOffboard));
            SwitchPanel mapTileTelemetryOn = new SwitchPanel(_settings, "Map tile telemetry",
                                                            nameof(DeveloperSettings.IsTelemetryForMapEnabled));
            SwitchPanel smartTrafficFlowOn = new SwitchPanel(_settings, "Smart Traffic Flow Management",
                                                             nameof(DeveloperSettings.IsSmartTrafficMgrEnabled));
            // Both screen-lock inputs bind two-way through IntConverter, so typed text reaches the
            // int property and model changes show in the box. They are not placed directly in the
            // main stack but inside the labelled groups built further down.
            TextEntry screenLockMinBattery = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.ScreenLockMinBattery),
                                                                            mode: BindingMode.TwoWay,
                                                                            converter: new IntConverter()), Keyboard.Numeric);

            TextEntry screenLockStationaryTime = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.ScreenLockStationaryTime),
                                                                                 mode: BindingMode.TwoWay,
                                                                                 converter: new IntConverter()),
                                                                   Keyboard.Numeric);
            SwitchPanel filteredGpsOn = new SwitchPanel(_settings, "Show Unfiltered GPS",
                                                        nameof(DeveloperSettings.ShowUnfilteredGps));
            var frmTimeThresholdLbl = BuildLabel("No GPS Report Time Threshold (seconds)");
            // This overload takes the property name as a plain path instead of a Binding object,
            // with a key string as its third argument.
            var frmTimeThresholdCtrl = BuildCustomInputBox(nameof(DeveloperSettings.TimeThresholdReportNoGPS), Keyboard.Url,
                                                           "Settings.DeveloperSettings.TimeThresholdReportNoGPS");

            var routeOotLbl = BuildLabel("Out-of-Route Threshold (meters)");
            // DoubleConverter converts between the entry text and the double threshold property,
            // which is a distance in meters.
            var routeOotCtrl = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.RouteOorThreshold), mode: BindingMode.Default,
                                                                converter: new DoubleConverter()), Keyboard.Numeric);

            var lastMileSatelliteViewThresholdLabel = BuildLabel( "Last Mile Satellite View Threshold (meters)");
            var lastMileSatelliteViewThresholdControl = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.LastMileSatelliteViewThresholdInMeters), mode: BindingMode.Default,
                                                                           converter: new IntConverter()), Keyboard.Numeric,
                                                                   "Settings.DeveloperSettings.LastMileSatelliteViewThreshold");
            // The label and its input share one stack, so the visibility binding below hides both
            // together.
            var lastMileSatelliteViewThresholdGroup = new StackLayout { Children = { lastMileSatelliteViewThresholdLabel, lastMileSatelliteViewThresholdControl } };
            // The group is shown only while IsLastMileSatelliteViewThresholdEnabled is true in its
            // binding context; while hidden it takes no layout space.
            lastMileSatelliteViewThresholdGroup.SetBinding(VisualElement.IsVisibleProperty,
                                                           nameof(DeveloperSettings.IsLastMileSatelliteViewThresholdEnabled));



            var testTimerFrequencyLbl = BuildLabel("Test Timer Frequency");
            var testTimerFrequencyCtrl = BuildCustomInputBox(new Binding(nameof(DeveloperSettings.TestTimerFrequency),
                                                                            mode: BindingMode.Default,
                                                                            converter: new IntConverter()), Keyboard.Numeric);

            SwitchPanel liveTrafficForceDisable = new SwitchPanel(_settings, "Disable Live Traffic",
                                                                  nameof(DeveloperSettings.LiveTrafficForceDisable));

            var liveTrafficUrlLbl = BuildLabel("Live Traffic URL");
            var liveTrafficUrlCtrl = BuildCustomInputBox(nameof(DeveloperSettings.LiveTrafficUrl), Keyboard.Url);
            // The text goes through Platform.Translate. Font size and color come from the shared
            // size manager and the current palette.
            var swapLiveTrafficServerBtn = new Button
                                                {
                                                    FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                                                    TextColor = ColorPalette.CurrentPalette.TextButtonForeground,
                                                    Text = Zennetia.Navigation.Platform.Translate("Switch Traffic Server")
                                                };
            // Tapping runs SwapLiveTrafficServerCommand on the bound view model; the button has no
            // click handler of its own.
            swapLiveTrafficServerBtn.SetBinding(Button.CommandProperty, nameof(SettingsViewModel.SwapLiveTrafficServerCommand));

            var awsS3DataPathLbl = BuildLabel("AWS S3 Data Path:");
            var awsS3DataPathCtrl = BuildCustomInputBox(nameof(DeveloperSettings.AwsS3DataPathUrl), Keyboard.Url);
            var resetAwsS3DataPathBtn = new Button
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Reset AWS S3 Data Path to Default"
            };
            // The reset action lives entirely in the bound ResetAwsS3DataPathUrlUrl command, so
            // the input above refreshes only through its own binding.
            resetAwsS3DataPathBtn.SetBinding(Button.CommandProperty, nameof(SettingsViewModel.ResetAwsS3DataPathUrlUrl));

            // Fetched once and reused in both group labels, so the platform lookup, and any log
            // line it writes, happens a single time per panel build.
            var deviceSpecificTimerEventName = GetDeviceSpecificTimerEventName();
            // Example: on Android this label reads "Max Stationary Seconds Until Wakelock
            // Release"; on iOS it ends with "Idle Timer Enabled" instead.
            var idleTimerThresholdGroup = new StackLayout
                                              {
                                                  Children =
                                                      {
                                                          BuildLabel($"Max Stationary Seconds Until {deviceSpecificTimerEventName}"),
                                                          screenLockStationaryTime
                                                      }
                                              };

            var minBatteryThresholdGroup = new StackLayout
                                               {
                                                   Children =
                                                       {
                                                           BuildLabel($"Min Battery % Before {deviceSpecificTimerEventName}"),
                                                           screenLockMinBattery
                                                       }
                                               };

            var noGpsTimeThresholdGroup = new StackLayout { Children = { frmTimeThresholdLbl, frmTimeThresholdCtrl } };
            var routeOotGroup = new StackLayout { Children = { routeOotLbl, routeOotCtrl } };
            var testTimerFreqGroup = new StackLayout { Children = { testTimerFrequencyLbl, testTimerFrequencyCtrl } };
            // Child order is the on-screen order, top to bottom: generated settings first, then
            // the fixed switches and inputs, ending with the live traffic controls and the server
            // switch button.
            StackLayout mainStack = new StackLayout
                                        {
                                            Children =
                                                {
                                                    CreateAutoUnshippedSettingsView(_settings),
                                                    antaliasingMapOn,
                                                    showTrafficMapOff,
                                                    mapTileTelemetryOn,
                                                    smartTrafficFlowOn,
                                                    filteredGpsOn,
                                                    frmTimeThresholdLbl,
                                                    frmTimeThresholdCtrl,
                                                    CreateEnableVehicleIconUpateFilter(_settings),
                                                    awsS3DataPathLbl,
                                                    awsS3DataPathCtrl,
                                                    resetAwsS3DataPathBtn,
                                                    CreateEnableMemoryWatcherSwitch(_settings),
                                                    CreateSendStandardRouteFeedbackSwitch(_settings),
                                                    idleTimerThresholdGroup,
                                                    minBatteryThresholdGroup,
                                                    routeOotGroup,
                                                    lastMileSatelliteViewThresholdGroup,
                                                    testTimerFreqGroup,
                                                    liveTrafficForceDisable,
                                                    liveTrafficUrlLbl,
                                                    liveTrafficUrlCtrl,
                                                    swapLiveTrafficServerBtn
                                                }
                                        };
            return mainStack;
        }

        /// <summary>
        /// Maps Device.RuntimePlatform to the wording for what happens once a screen-lock threshold
        /// is reached. Only iOS and Android are matched. Any other platform is logged and gets an
        /// empty string, so both labels end right after "Until" and "Before".
        /// </summary>
        private string GetDeviceSpecificTimerEventName()
        {
            var runtimePlatform = Device.RuntimePlatform;
            switch (runtimePlatform)
            {
                // Device.iOS and Device.Android are string constants, which is what lets them
                // serve as case labels.
                case (Device.iOS):
                    return "Idle Timer Enabled";
                case (Device.Android):
                    return "Wakelock Release";
            }

            Logger.Log($"Unrecognized platform '{runtimePlatform}'.");
            return string.Empty;
        }

        /// <summary>
        /// Turns each entry from settings.UnshippedSettings() into a control, stacked in the order
        /// the entries arrive. Each entry is a tuple: Item1 is the property name, Item2 its value
        /// type, Item3 an optional name of another property that gates it, Item4 an optional
        /// display label, and Item5 a trailing argument forwarded to the control.
        /// </summary>
        private View CreateAutoUnshippedSettingsView(SettingsViewModel settings)
        {
            StackLayout unshippedStack = new StackLayout();

            settings.UnshippedSettings()
                    .ForEach(
                        setting =>
                            {
                                View control = null;
                                string label = string.Empty;
                                // Match runs the first lambda with the label when Item4 holds one.
                                // Otherwise it runs the second, which derives a display string
                                // from the camel-case property name in Item1.
                                setting.Item4.Match(x => { label = x; }, () => { label = Util.StringUtils.CamelCaseToDisplayString(setting.Item1); });
                                // The value type picks the control: bool gives a switch, string or
                                // double gives a labelled text box, and int gives a labelled
                                // numeric box.
                                if (setting.Item2 == typeof(bool))
                                {
                                    // The binding path is BindingPropertyName applied to the raw
                                    // setting name, not the name itself.
                                    control = new SwitchPanel(settings, label, _settings.BindingPropertyName(setting.Item1), setting.Item5);
                                    // These three switches are greyed out while
                                    // ShouldEnableOffboard is false. If such an entry also carries
                                    // Item3, the IsEnabled binding set further down replaces this
                                    // one, because a bindable property holds one binding at a
                                    // time.
                                    switch (setting.Item1)
                                    {
                                        case (nameof(DeveloperSettings.ShouldDisplayOffboardRouteIndicator)):
                                        case (nameof(DeveloperSettings.DisableOnboardRoutingWhenOffboardEnabled)):
                                        case (nameof(DeveloperSettings.OffboardJVs)):
                                            (control as SwitchPanel).SetBinding(IsEnabledProperty, nameof(SettingsViewModel.ShouldEnableOffboard));
                                            break;
                                    }
                                }
                                else if (setting.Item2 == typeof(string) || setting.Item2 == typeof(double))
                                {
                                    // The keyboard is chosen by name: the lower-cased name is
                                    // searched for "url". For example, "LiveTrafficUrl" becomes
                                    // "livetrafficurl" and gets the URL keyboard, while a name
                                    // without "url" gets the default keyboard.
                                    control = new StackLayout
                                                  {
                                                      Children =
                                                          {
                                                              BuildLabel(label),
                                                              BuildCustomInputBox(_settings.BindingPropertyName(setting.Item1),
                                                                                  setting.Item1.ToLower().Contains("url") ? Keyboard.Url : Keyboard.Default,
                                                                                  setting.Item5)
                                                          }
                                                  };
                                }
                                else if (setting.Item2 == typeof(int))
                                {
                                    // int settings differ only in using the numeric keyboard; no
                                    // converter is passed, unlike the hand-built int inputs in
                                    // Init.
                                    control = new StackLayout
                                                  {
                                                      Children =
                                                          {
                                                              BuildLabel(label),
                                                              BuildCustomInputBox(_settings.BindingPropertyName(setting.Item1),
                                                                                  Keyboard.Numeric, setting.Item5)
                                                          }
                                                  };
                                }
                                else
                                {
                                    // Any other value type throws out of ForEach, Init and the
                                    // constructor, so one unsupported entry stops the whole panel
                                    // from being built.
                                    throw new Exception($"Unknown unshipped setting type: {setting.Item2}");
                                }

                                if (control != null)
                                {
                                    // IfSome runs only when Item3 names a gating property. The
                                    // binding's source is set to settings explicitly, so it reads
                                    // that property from the view model rather than from whatever
                                    // binding context the control inherits.
                                    setting.Item3.IfSome(delegate(string protectedBy)
                                    {
                                        var binding = new Binding(_settings.BindingPropertyName(protectedBy), source: settings);
                                        control.SetBinding(IsEnabledProperty, binding);
                                    });
                                    unshippedStack.Children.Add(control);
                                }
                            });
            return unshippedStack;
        }

        /// <summary>
        /// This is one of three small factories for fixed switches. Each binds a DeveloperSettings
        /// property by name, and only the route-feedback one also passes a key string.
        /// </summary>
        private SwitchPanel CreateEnableVehicleIconUpateFilter(SettingsViewModel settings)
        {
            return new SwitchPanel(settings, "Filter Unnecessary Map Updates", nameof(DeveloperSettings.ShouldFilterUnnecessaryMapUpdate));
        }

        private SwitchPanel CreateEnableMemoryWatcherSwitch(SettingsViewModel settings)
        {
            return new SwitchPanel(settings, "Display Memory Info", nameof(DeveloperSettings.IsMemoryUsageWatcherEnabled));
        }

        private SwitchPanel CreateSendStandardRouteFeedbackSwitch(SettingsViewModel settings)
        {
            return new SwitchPanel(settings, "Send Standard Route Feedback", nameof(DeveloperSettings.ShouldSendStandardRouteFeedback),"Settings.DeveloperSettings.SendStandardRouteFeedback");
        }
    }
}
