/*
 * Builds one tappable row for a point of interest. The left column holds the icon, the middle
 * holds the name with its distance and an optional address, and the right holds a turn badge. The
 * whole layout is built once in the constructor from the POI, the current location and the
 * preference service, so the distance shown is the one at construction time. Tapping anywhere on
 * the row raises OnPoiSelected with the row's POI. Text colors bind to CurrentPalette on whatever
 * BindingContext the row inherits, because none is set here.
 */
using System;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.PoiSearch;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class PoiListItem : ContentView
    {
        private readonly NavPoi _navPoi;
        private Zennetia.GeoBase.LatLon _currentLocation;
        private IPreferenceService _preferenceService;

        /// <summary>
        /// Starts with an empty handler, so the tap handler can raise it with no subscribers and no
        /// null check.
        /// </summary>
        public event Action<NavPoi> OnPoiSelected = (NavPoi) => { };

        public PoiListItem(NavPoi navPoi, Zennetia.GeoBase.LatLon currentLocation, IPreferenceService preferenceService)
        {
            _navPoi = navPoi;
            _currentLocation = currentLocation;
            _preferenceService = preferenceService;

            // Later changes to the fields do not rebuild this content.
            Content = CreateUI();
        }

        private Grid CreateUI()
        {
            var distanceFormatter = new Helpers.DistanceFormatter(false);
            var gridLayout = new Grid();

            // Rows
            gridLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            // The action column and badge are three quarters of the default badge size. A default
            // of 40 would give 30.
            var actionButtonSize = BadgeButton.DefaultSize * 0.75;

            // Columns
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(BadgeButton.DefaultSize, GridUnitType.Absolute)
            });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            gridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(actionButtonSize, GridUnitType.Absolute)
            });

            // InputTransparent lets taps on the badge fall through to the grid's tap recognizer.
            var button = new BadgeButton(BadgeButton.TurnRight, null, null,
                                         actionButtonSize, double.MaxValue)
            {
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                HasCircleBackground = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = 0.7,
                InputTransparent = true
            };

            // Circle backdrop, placed in the same cell as the icon.
            var poiIconCircle = new Image
            {
                Source = "textures/poi_circle.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = BadgeButton.DefaultSize / 2,
                HeightRequest = BadgeButton.DefaultSize / 2,
                Margin = new Thickness(UISizeManager.ScaledX(10), 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            string poiImage = GetPoiIcon(_navPoi);
            var poiIcon = new Image
            {
                Source = poiImage,
                Aspect = Aspect.AspectFit,
                WidthRequest = BadgeButton.DefaultSize / 2,
                HeightRequest = BadgeButton.DefaultSize / 2,
                Margin = new Thickness(UISizeManager.ScaledX(10), 0, 0, 0),
                Scale = 0.7,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // When the name is blank, the address is shown in its place.
            string POIName = _navPoi.Name;
            if (string.IsNullOrWhiteSpace(POIName))
            {
                POIName = _navPoi.Address;
            }
            string POIAddress = _navPoi.Address;

            // The address line is dropped when the name already contains it, ignoring case. A name
            // of "Cafe, 5 Main St" with the address "5 main st" shows no address line. A name
            // taken from the address above always drops it.
            if (!string.IsNullOrWhiteSpace(POIName) && POIName.Contains(POIAddress, StringComparison.OrdinalIgnoreCase))
                POIAddress = string.Empty;

            // The straight distance in meters from the current location is formatted according to
            // the user's preferences.
            var distanceInMeters = _currentLocation.QuickDistanceTo(_navPoi.Location, Zennetia.GeoBase.DistanceUnit.METERS);
            var distanceToPoiText = distanceFormatter.Format(_preferenceService, distanceInMeters);

            // The label reads as the name, then " - ", then the formatted distance.
            var POILabelString = string.Format("{0} - {1}", POIName, distanceToPoiText);

            var POILabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Text = POILabelString,
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.SemiBoldStyle, StyleHelper.UIElementType.Label),
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                LineBreakMode = LineBreakMode.WordWrap,
                MaxLines = 3
            };
            // The path starts at CurrentPalette on the inherited binding context and reads its
            // DarkText member.
            POILabel.SetBinding(Label.TextColorProperty, $"{nameof(BaseViewModel.CurrentPalette)}.DarkText");

            var poiLabelStack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                Children =
                {
                    POILabel
                }
            };

            // A second, smaller line appears only if an address survived the duplicate check
            // above.
            if (!string.IsNullOrWhiteSpace(POIAddress))
            {
                var poiAddressLabel = new Label()
                {
                    AutomationId = "PoiDetailView.Address",
                    Text = POIAddress,
                    LineBreakMode = LineBreakMode.WordWrap,
                    FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.SmallMedium),
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                poiAddressLabel.SetBinding(Label.TextColorProperty, $"{nameof(BaseViewModel.CurrentPalette)}.MediumLightText");

                poiLabelStack.Children.Add(poiAddressLabel);
            }

            // This is the same test as the first branch of GetPoiIcon, so the circle appears only
            // when the icon comes from the POI type map.
            if (_navPoi.NavSiteSuggestion.NavSite.PoiTypes != null) {
                gridLayout.Children.Add(poiIconCircle, 0, 0);
            }
            // Added after the circle, so it draws on top of it in cell (0,0).
            gridLayout.Children.Add(poiIcon, 0, 0);
            gridLayout.Children.Add(poiLabelStack, 1, 0);
            gridLayout.Children.Add(button, 2, 0);

            // The recognizer sits on the whole grid, so a tap on any column selects the POI.
            var gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += (s, e) => OnPoiSelected(_navPoi);
            gridLayout.GestureRecognizers.Add(gestureRecognizer);

            return gridLayout;
        }

        /// <summary>
        /// Resolves an image path in order of preference. It uses the first POI type through
        /// PoiUIHelper's map if there are types, otherwise the custom marker category's image name,
        /// and otherwise an empty name.
        /// </summary>
        private string GetPoiIcon(NavPoi poi)
        {
            var image = string.Empty;

            if (poi.NavSiteSuggestion.NavSite.PoiTypes != null)
            {
                image = PoiUIHelper.PoiTypeToImageMap[poi.NavSiteSuggestion.NavSite.PoiTypes[0]];
            }
            else if (poi.NavSiteSuggestion.NavSite.CustomMarkerType != CustomMarkerSearch.CustomMarkerTypes.None)
            {
                image = CustomMarkerSearch.CustomMarkerUtil.MarkerCategoryMap[poi.NavSiteSuggestion.NavSite.CustomMarkerType].ImageName;
            }

            image = "textures/" + image;
            // A name such as "cafe" becomes "textures/cafe.png", while "cafe.svg" keeps its own
            // extension.
            image += String.IsNullOrEmpty(System.IO.Path.GetExtension(image)) ? ".png" : string.Empty;
            return image;
        }
    }
}
