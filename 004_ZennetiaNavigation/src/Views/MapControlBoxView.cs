/*
 * Builds a map settings panel whose toggle buttons for satellite view, points of interest, custom
 * markers and traffic raise events when switched, while a cross button raises OnClose. The
 * constructor creates the buttons once from the first MapControlStatus and keeps them in fields.
 * LayoutUI then rebuilds the framed menu around those same instances on each Update, so POI and
 * marker toggle state carries across layouts. Subscribers act on the map through the events and
 * read the POI and marker toggles back through the query methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Mapping;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class MapControlBoxView : AbsoluteLayout
    {
        /// <summary>
        /// Every event starts with an empty handler, so the invocations below need no null check
        /// when nothing is subscribed.
        /// </summary>
        public event Action SwitchToDefaultMapType = () => { };
        public event Action SwitchToSatelliteMapType = () => { };
        public event Action SearchPOIs = () => { };
        public event Action RemovePOIs = () => { };
        public event Action SearchCustomMarkers = () => { };
        public event Action RemoveCustomMarkers = () => { };

        public event Action OnClose = () => { };
        public event Action<bool> SetTrafficStatus = (isEnabled) => { };

        private CustomButton _buttonMapTypeSatellite;
        private CustomButton _buttonMapDetailsPOI;
        private CustomButton _buttonMapDetailsMarkers;
        private CustomButton _buttonTraffic;
        /// <summary>
        /// The last status given; the parameterless Update lays out again with it.
        /// </summary>
        private MapControlStatus _mapControlStatus;
        private BadgeButton _buttonClose;
        private readonly ITranslator _translator;

        public MapControlBoxView(ITranslator translator, MapControlStatus mapControlStatus)
        {
            _translator = translator;
            _mapControlStatus = mapControlStatus;
            // Buttons must exist before LayoutUI runs, because the menu bar builders set and add
            // the button fields.
            CreateButtons(mapControlStatus);
            LayoutUI(mapControlStatus);
        }

        public bool IsPoiSearchEnabled()
        {
            // Reads the toggle itself rather than the status, so it reflects taps made since the
            // last Update.
            return _buttonMapDetailsPOI.IsSet;
        }

        public bool IsCustomMarkerSearchEnabled()
        {
            return _buttonMapDetailsMarkers.IsSet;
        }

        /// <summary>
        /// Clears the four toggles in place without rebuilding the layout.
        /// </summary>
        public void ResetStatus()
        {
            _buttonMapTypeSatellite.IsSet = false;
            _buttonMapDetailsPOI.IsSet = false;
            _buttonMapDetailsMarkers.IsSet = false;
            _buttonTraffic.IsSet = false;
        }

        public void Update()
        {
            LayoutUI(_mapControlStatus);
        }

        /// <summary>
        /// Keeps the status for later parameterless Update calls.
        /// </summary>
        public void Update(MapControlStatus mapControlStatus)
        {
            _mapControlStatus = mapControlStatus;
            LayoutUI(mapControlStatus);

            // These checks switch satellite and traffic on even when their bars were left out of
            // the layout; a false flag does not switch either off here.
            if (mapControlStatus.IsInSatelliteView)
            {
                _buttonMapTypeSatellite.IsSet = true;
            }

            if (mapControlStatus.IsTrafficEnabled)
            {
                _buttonTraffic.IsSet = true;
            }
        }

        /// <summary>
        /// Mirrors a traffic state reported from elsewhere onto the toggle.
        /// </summary>
        public void OnTrafficStateChanged(bool isActive)
        {
            if (_buttonTraffic != null)
            {
                _buttonTraffic.IsSet = isActive;
            }
        }


        private ButtonBar CreateMapTypeMenuBar(bool isInSatelliteView)
        {
            // Each rebuild overwrites the satellite toggle with the status value, replacing
            // whatever the user last chose.
            _buttonMapTypeSatellite.IsSet = isInSatelliteView;

            return new ButtonBar(_translator.Translate("mapcontrolbox/map_type"), _buttonMapTypeSatellite);
        }

        private void SetMapType(bool isSatelliteView)
        {
            // Turns the toggle value into one of two events.
            if (isSatelliteView)
            {
                SwitchToSatelliteMapType();
            }
            else
            {
                SwitchToDefaultMapType();
            }
        }

        /// <summary>
        /// Only enabled features get a button. For example, POI search on, marker search off and
        /// traffic supported gives a bar of POI then traffic. With nothing enabled, the bar gets an
        /// empty array. The traffic toggle is reset from the status here, while the POI and marker
        /// toggles keep their current state.
        /// </summary>
        private ButtonBar CreateMapDetailsMenuBar(MapControlStatus mapControlStatus)
        {
            var buttonList = new List<CustomButton>();
            if (mapControlStatus.ShouldEnablePoiSearch)
                buttonList.Add(_buttonMapDetailsPOI);
            if (mapControlStatus.ShouldEnableCustomMarkerSearch)
            {
                buttonList.Add(_buttonMapDetailsMarkers);
            }
            if (mapControlStatus.IsTrafficSupported)
            {
                _buttonTraffic.IsSet = mapControlStatus.IsTrafficEnabled;
                buttonList.Add(_buttonTraffic);
            }

            return new ButtonBar(_translator.Translate("mapcontrolbox/map_details"), buttonList.ToArray());
        }



        private CustomButton CreateSatelliteButton(bool isToggled)
        {
            // The icon is picked from the night mode at creation time. Since the button is built
            // once, a later mode change does not swap it.
            return new CustomButton(_translator.Translate("mapcontrolbox/last_mile_satellite"), ColorPalette.CurrentMode == NightMode.Night ? "satellite_white" : "satellite_black", (isSatelliteView) => { SetMapType(isSatelliteView); }, "Map.ButtonMapTypeSatellite", isToggled);
        }


        private CustomButton CreatePoisButton(bool isToggled)
        {
            // On turns on POI search and off removes the POIs, so subscribers need both events.
            return new CustomButton(_translator.Translate("mapcontrolbox/pois"), "poi_black", (isPoiSearchOn) => { if (isPoiSearchOn) SearchPOIs(); else RemovePOIs(); }, "Map.ButtonMapDetailsPOI", isToggled);
        }

        private CustomButton CreateTrafficButton(bool isToggled)
        {
            return new CustomButton(_translator.Translate("mapcontrolbox/traffic"), ColorPalette.CurrentMode == NightMode.Night ? "traffic_white" : "traffic_black", (isTrafficOn) => { SetTrafficStatus(isTrafficOn); }, "Map.ButtonMapDetailsTraffic", isToggled);
        }


        private void CreateButtons(MapControlStatus mapControlStatus)
        {
            _buttonClose = CreateCloseButton();
            _buttonMapTypeSatellite = CreateSatelliteButton(mapControlStatus.IsInSatelliteView);
            _buttonTraffic = CreateTrafficButton(mapControlStatus.IsTrafficEnabled);
            _buttonMapDetailsPOI = CreatePoisButton(mapControlStatus.IsSearchingPois);
            _buttonMapDetailsMarkers = CreateMarkersButton(mapControlStatus.IsSearchingMarkers);
        }

        private BadgeButton CreateCloseButton()
        {
            // A scale of 0.85 draws the cross slightly smaller than its default size.
            var button = new BadgeButton(BadgeButton.Cross)
            {   AutomationId = "Map.ButtonCloseMapSettingFrame",
                Scale = 0.85,
                HorizontalOptions = LayoutOptions.End,
                Command = new Command(() => { OnClose(); })
                
            };
            // Text color follows the palette through a binding resolved against the inherited
            // BindingContext.
            button.SetBinding(BadgeButton.TextColorProperty, "CurrentPalette.DarkText");
            return button;
        }

        private CustomButton CreateMarkersButton(bool isToggled)
        {
            // Same on/off pattern as the POI button, raising the marker events.
            return new CustomButton(_translator.Translate("mapcontrolbox/markers"), "marker_blue_white", (isMarkerOn) => { if (isMarkerOn) SearchCustomMarkers(); else RemoveCustomMarkers(); }, "Map.ButtonMapDetailsMarkers", isToggled);
        }



        private void LayoutUI(MapControlStatus mapControlStatus)
        {
            // Clearing first keeps repeated layouts from stacking frames; the stored buttons are
            // added again below.
            Children.Clear();

            var controlsStackLayout
                = new StackLayout()
                {
                    Padding = 0,
                    Spacing = 0,
                };

            // The map type section appears only when the option is enabled and the route is within
            // the last mile.
            if (mapControlStatus.ShouldEnableMapTypeOption && mapControlStatus.IsWithinLastMileToDestination)
            {
                var menuBar = CreateMapTypeMenuBar(mapControlStatus.IsInSatelliteView);
                controlsStackLayout.Children.Add(menuBar);
                // A thin light gray rule, then a transparent spacer of scaled height 2, separates
                // the map type bar from the details bar.
                controlsStackLayout.Children.Add(new Rule(Rule.RuleOrientation.Horizontal, 0.5, Color.LightGray, 8, -1));

                controlsStackLayout.Children.Add(new BoxView()
                {
                    BackgroundColor = Color.Transparent,
                    HeightRequest = UISizeManager.ScaledY(2)
                });
            }

            var detailsMenuBar = CreateMapDetailsMenuBar(mapControlStatus);
            controlsStackLayout.Children.Add(detailsMenuBar);

            var box = new Frame
            {
                HasShadow = true,
                CornerRadius = 0,
                BorderColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout() { Spacing = 0, Children = { controlsStackLayout } },
                Padding = UISizeManager.ScaledXY(15) // controlsStackLayout.Padding gets ignored by the compression frame, so we need to tell it to stay an appropriate distance away from the inner contents.
            };

            box.SetBinding(Frame.BackgroundColorProperty, "CurrentPalette.LightBackground");
            box.BorderColor = Color.LightGray;
            
            
            // With YProportional and WidthProportional, y 1 pins the frame to the bottom and width
            // 1 spans the full width, while the height sizes to content.
            Children.Add(box,
                        new Rectangle(x: 0,
                                      y: 1,
                                      width: 1,
                                      height: AbsoluteLayout.AutoSize),
                        AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);

            

            // XProportional with x 1 puts the close button at the right edge; its y is fixed at 0
            // until the handler below moves it.
            Children.Add(_buttonClose, new Rectangle(x: 1, y: 0, width: AbsoluteLayout.AutoSize, height: AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.XProportional);

            // Each layout builds a new frame and hooks this handler to it. The handler moves the
            // close button to the frame's current top, so it sits on the frame's top-right corner.
            box.SizeChanged += (s, e) =>
            {
                UIHelper.LayoutToAbsoluteLocation(_buttonClose, new Rectangle(1, box.Y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize), false);
            };

        }
    }
}
