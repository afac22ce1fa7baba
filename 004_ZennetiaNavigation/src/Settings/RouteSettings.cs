/*
 * Shows a page of routing switches bound to a shared settings view model, plus a warning and a
 * button that resets routing preferences to local defaults and asks for a server sync over the
 * event bus. The constructor registers for bus events, takes a snapshot of the stored routing
 * preferences and then builds the UI. The sync reply and timeout handlers run on the main thread
 * and act only on the pending request; they copy preferences back into the view model and take a
 * new snapshot. On close, a fresh snapshot is compared with the saved one to set the modified
 * flags, and the page leaves the bus.
 */
using System;
using System.Collections.Generic;
using LanguageExt;
using static LanguageExt.Prelude;
using Zennetia.Navigation.Cancel;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    internal class RouteSettings : SettingsPanel
    {
        private SwitchPanel _avoidUTurns;
        private SwitchPanel _useTollRoads;
        private SwitchPanel _sameSideRouting;
        private SwitchPanel _avoidFerries;
        private SwitchPanel _useHistoricTraffic;
        private SwitchPanel _useLiveTraffic;

        private WarningMessage _warningMessage;
        private SimpleButton _buttonResetDefaults;

        private readonly IPreferenceService _preferenceService;
        private readonly IPlatform _platform;
        private readonly IEventBus _eventBus;
        private readonly IInvoker _mainThreadInvoker;
        /// <summary>
        /// Routing preferences as they stood when the page opened, or after the last sync or
        /// timeout. OnClose compares a fresh snapshot against it.
        /// </summary>
        private RouteSettingsData _oldRouteSettingsData;

        /// <summary>
        /// Pending sync request, or None when nothing is outstanding. The handlers pass it to
        /// EventBus.AreWeInterested with each reply.
        /// </summary>
        private Option<RequestInfo> _requestSyncRouteSetting = None;

        public RouteSettings(SettingsViewModel settings, IPreferenceService preferenceService,
                             IPlatform platform, IEventBus eventBus, IInvoker invoker)
                             : base(settings)
        {
            _preferenceService = preferenceService;
            _platform = platform;
            _eventBus = eventBus;
            _mainThreadInvoker = invoker;
            // Registering lets the Handle methods below receive replies and timeouts. OnClose
            // undoes it.
            _eventBus.Register(this);

            // The snapshot is taken before BuildUI so the baseline reflects stored preferences,
            // not anything the page changes afterwards.
            _oldRouteSettingsData = RouteSettingsData.From(_preferenceService);
            BuildUI();
        }

        override public void OnClose()
        {
            // Clearing the pending request first means a reply that arrives after close has no
            // stored request to match.
            _requestSyncRouteSetting = None;
            var newPreferences = RouteSettingsData.From(_preferenceService);
            // Any difference in routing values also sets the vehicle-settings flag. Nothing here
            // ever clears that flag, so an earlier true stays true.
            if (!newPreferences.Equals(_oldRouteSettingsData))
            {
                _preferenceService.WasVehicleSettingsModified = true;
            }
            // Unlike the vehicle flag, the routing flag is written either way, so closing with no
            // change stores false.
            _preferenceService.WasRoutingSettingsModified = !newPreferences.Equals(_oldRouteSettingsData);

            _eventBus?.Unregister(this);

            base.OnClose();
        }

        private void BuildUI()
        {
            // Each panel takes a label key, the name of the bool view-model property it toggles,
            // and an automation id.
            _avoidUTurns = new SwitchPanel(_settings, "settings/route/avoid_u-turns",
                                           nameof(_settings.RouteAvoidUTurns), "Settings.RouteSettings.AvoidUTurns");

            _useTollRoads = new SwitchPanel(_settings, "settings/route/toll_road",
                                            nameof(_settings.RouteUseTollRoads), "Settings.RouteSettings.RouteUseTollRoads");

            _sameSideRouting = new SwitchPanel(_settings, "settings/route/same_side",
                                               nameof(_settings.RouteSameSideRouting), "Settings.RouteSettings.RouteSameSideRouting");

            _avoidFerries = new SwitchPanel(_settings, "settings/route/avoid_ferries",
                                            nameof(_settings.RouteAvoidFerries), "Settings.RouteSettings.RouteAvoidFerries");

            _useHistoricTraffic = new SwitchPanel(_settings, "settings/route/use_historic",
                                                  nameof(_settings.RouteUseHistoricTraffic), "Settings.RouteSettings.RouteUseHistoricTraffic");

            _useLiveTraffic = new SwitchPanel(_settings, "settings/route/use_live",
                                              nameof(_settings.RouteUseLiveTraffic), "Settings.RouteSettings.RouteUseLiveTraffic");

            _warningMessage = new WarningMessage();
            UIHelper.BindText(_warningMessage, "phrase/admin_disabled_settings");
            _warningMessage.Margin = 5;
            _warningMessage.AutomationId = "Settings.RouteSettings.WarningMessage";
            // The inverse converter makes the warning visible exactly when drivers may not change
            // routing settings.
            _warningMessage.SetBinding(IsVisibleProperty, new Binding(nameof(_settings.AllowDriverChangeRoutingSettings), BindingMode.OneWay, new InverseBooleanConverter()));

            // Live traffic is left out because its enabled state also depends on
            // LiveTrafficForceDisable. It is set by hand below.
            var switchPanels = new List<SwitchPanel> { _avoidUTurns, _useTollRoads, _sameSideRouting, _avoidFerries, _useHistoricTraffic};
            switchPanels.ForEach(x => x.SetBinding(SwitchPanel.IsEnabledProperty, path: nameof(_settings.AllowDriverChangeRoutingSettings)));

            // For example, with force-disable true the switch is off even if changes are allowed.
            // With force-disable false and permission true, it is enabled.
            if (_settings.LiveTrafficForceDisable)
            {
                _useLiveTraffic.IsEnabled = false;
            }
            else
            {
                _useLiveTraffic.IsEnabled = _settings.AllowDriverChangeRoutingSettings;
            }

            // Keeps the live-traffic switch current when either controlling property changes
            // later. The handler is never removed.
            _settings.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(_settings.LiveTrafficForceDisable) || e.PropertyName == nameof(_settings.AllowDriverChangeRoutingSettings))
                    {
                        if (_settings.LiveTrafficForceDisable)
                        {
                            _useLiveTraffic.IsEnabled = false;
                        }
                        else
                        {
                            _useLiveTraffic.IsEnabled = _settings.AllowDriverChangeRoutingSettings;
                        }
					}
                };


            var pageControlHeight = UISizeManager.ScaledY(6);

            _buttonResetDefaults = new SimpleButton
            {
                AutomationId = "Settings.RouteSettings.ButtonResetToDefaultSettings"
            };
            UIHelper.BindText(_buttonResetDefaults, "settings/driver/refresh_server");
            // The normal and disabled text colors use the same palette entry, so the label stays
            // white while the button is disabled.
            _buttonResetDefaults.SetBinding(SimpleButton.TextColorProperty, "CurrentPalette.White");
            _buttonResetDefaults.SetBinding(SimpleButton.DisabledTextColorProperty, "CurrentPalette.White");
            _buttonResetDefaults.Tapped += RefreshServerSettings;
            // Besides this binding, RefreshServerSettings and the handlers also set IsEnabled
            // directly.
            _buttonResetDefaults.SetBinding(IsEnabledProperty, nameof(_settings.AllowDriverChangeRoutingSettings));
            _buttonResetDefaults.UpdateColor();

            var switchPanelsLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    _warningMessage,
                    _avoidUTurns,
                    _useTollRoads,
                    _sameSideRouting,
                    _avoidFerries,
                    _useHistoricTraffic,
                    _useLiveTraffic,
                }
            };

            var resetButtonLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = UISizeManager.ScaledXY(5),
                Children = { _buttonResetDefaults }
            };

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.Start,
                Content = switchPanelsLayout,
            };


            Content = new StackLayout
            {
                Padding = 0,
                Margin = 0,
                Children =
                {
                    scrollView,
                    resetButtonLayout
                }
            };

            // Example: a page 800 high with a reset area 100 high gives the scroll view 700. The
            // button always takes 60% of the page width.
            SizeChanged += (sender, arg) =>
            {
                _buttonResetDefaults.WidthRequest = Width * 0.6;
                scrollView.HeightRequest = Height - resetButtonLayout.Height;
            };

            // Sets an initial width from whatever Width is now, before any SizeChanged has fired.
            _buttonResetDefaults.WidthRequest = Width * 0.6;

            UpdateColors();
        }

        /// <summary>
        /// Local routing defaults are applied first, then a forced sync is requested with a
        /// 30-second timeout. The returned request is stored so replies can be matched to it. The
        /// button stays off until a reply or timeout runs UpdateUI.
        /// </summary>
        public void RefreshServerSettings()
        {
            Logger.Log("Refreshing server settings...");
            _buttonResetDefaults.IsEnabled = false;
            _preferenceService.ResetRoutingSettingsToLocalDefaults();
            var request = new SyncDriverSettingRequest(SyncDriverSettingRequest.SettingsType.ForceSyncRoutingSettings);
            _requestSyncRouteSetting = _eventBus.Request(request, TimeSpan.FromSeconds(30), this);
        }

        [Handle(LogEvents = true)]
        public void Handle(SyncDriverSettingsReply reply)
        {
            // Runs on the main thread because the work touches UI state. The lambda is handed to
            // AreWeInterested together with the stored request.
            _mainThreadInvoker.Run(() => EventBus.AreWeInterested(_requestSyncRouteSetting,
                                                                  reply, req =>
            {
                _requestSyncRouteSetting = None;
                // On error the UI shows the current preferences, as on timeout, and UpdateUI
                // turns the button back on.
                if (reply.Error == null)
                {
                    UpdateUI(_preferenceService);
                    _oldRouteSettingsData = RouteSettingsData.From(_preferenceService);
                    _preferenceService.WasRoutingSettingsModified = false;
                }
                else
                {
                    UpdateUI(_preferenceService);
                }
            }));
        }

        [Handle(LogEvents = true)]
        public void Handle(RequestTimeout reply)
        {
            _mainThreadInvoker.Run(() => EventBus.AreWeInterested(_requestSyncRouteSetting,
                                                                  reply, req =>
            {
                _requestSyncRouteSetting = None;
                // Enables the button according to the stored permission.
                _buttonResetDefaults.IsEnabled = _preferenceService.AllowDriverChangeRoutingSettings;
                _oldRouteSettingsData = RouteSettingsData.From(_preferenceService);
                _preferenceService.WasRoutingSettingsModified = false;
                UpdateUI(_preferenceService);
            }));
        }

        /// <summary>
        /// Copies each routing preference into the view model, which moves the bound switches. It
        /// also applies permission to the button, takes a new snapshot and clears the
        /// routing-modified flag, so a later OnClose compares against these values.
        /// </summary>
        private void UpdateUI(IPreferenceService preferenceService)
        {
            _settings.AllowDriverChangeRoutingSettings = preferenceService.AllowDriverChangeRoutingSettings;
            _buttonResetDefaults.IsEnabled = preferenceService.AllowDriverChangeRoutingSettings;

            _settings.RouteAvoidUTurns = preferenceService.RouteAvoidUTurns;
            _settings.RouteUseTollRoads = preferenceService.RouteUseTollRoads;
            _settings.RouteSameSideRouting = preferenceService.RouteSameSideRouting;
            _settings.RouteAvoidFerries = preferenceService.RouteAvoidFerries;
            _settings.RouteUseHistoricTraffic = preferenceService.RouteUseHistoricTrafficData;
            _settings.RouteUseLiveTraffic = preferenceService.RouteUseLiveTrafficData;
            // LiveTrafficForceDisable is set last, and the PropertyChanged handler then recomputes
            // whether the live-traffic switch is enabled.
            _settings.LiveTrafficForceDisable = preferenceService.LiveTrafficForceDisable;
            _oldRouteSettingsData = RouteSettingsData.From(preferenceService);
            preferenceService.WasRoutingSettingsModified = false;
        }

        /// <summary>
        /// The null check lets this run before BuildUI has created the panels. Unlike the binding
        /// list in BuildUI, the live-traffic panel is included here.
        /// </summary>
        public sealed override void UpdateColors()
        {
            base.UpdateColors();
            var switchPanels = new List<SwitchPanel> { _avoidUTurns, _useTollRoads, _sameSideRouting, _avoidFerries, _useHistoricTraffic, _useLiveTraffic };
            switchPanels.ForEach(x => x?.UpdateColor());
        }
    }
}
