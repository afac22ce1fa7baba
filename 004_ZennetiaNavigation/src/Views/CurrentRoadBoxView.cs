/*
 * Shows the current road name in a rounded box drawn over two stacked rounded backgrounds, and
 * hides the whole box when there is no road name. The constructor creates the backgrounds and
 * binds their colors to the view model's palette. OnAppearing then adds the label and the
 * visibility binding, so it must run before any text appears. Setting IsSafetyMode re-points the
 * inner background at another palette entry. UpdateColors swaps the palette on the shared view
 * model, and every palette-bound color reads from that property path.
 */
using System;
using System.Reactive.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Common;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.PointToPointRoad;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class CurrentRoadBoxView : RelativeLayout
    {
        /// <summary>
        /// Stays null until OnAppearing runs, and is replaced by a new label on each call.
        /// </summary>
        private AutoFitLabel _address;

        private readonly SuperBoxView _backgroundBoxView;
        /// <summary>
        /// Semi-transparent layer that sits under the opaque inner box; both have the same size and
        /// corner radius.
        /// </summary>
        private readonly SuperBoxView _outterBackgroundBoxView;
        private GuidanceViewModel _viewModel;
        private bool _isSafetyMode;

        private double PaddingSizeX
        {
            get
            {
                return UISizeManager.ScaledX(8.0);
            }
        }

        private double PaddingSizeY
        {
            get
            {
                return UISizeManager.ScaledY(8.0);
            }
        }

        public bool IsSafetyMode
        {
            get { return _isSafetyMode; }
            // The setter rebinds the inner background, so switching the mode at any time changes
            // its color source at once.
            set
            {
                _isSafetyMode = value;
                BindBackgroundColor();
            }
        }

        public CurrentRoadBoxView(GuidanceViewModel viewModel)
        {
            BindingContext = viewModel;
            _viewModel = viewModel;

            _outterBackgroundBoxView = new SuperBoxView
            {
                BorderRadius = 10,
                Opacity = 0.65
            };
            _backgroundBoxView = new SuperBoxView
            {
                BorderRadius = 10
            };


            // These bindings resolve against the BindingContext assigned above.
            BindBackgroundColor();

            // The outer box is added first so it draws behind the inner box. Both boxes stretch to
            // the parent's full width and height.
            Children.Add(
                _outterBackgroundBoxView,
                Constraint.Constant(0.0),
                Constraint.Constant(0.0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
            Children.Add(
                _backgroundBoxView,
                Constraint.Constant(0.0),
                Constraint.Constant(0.0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));
        }

        public void OnAppearing()
        {
            // Removing the previous label keeps repeated calls from stacking several labels in
            // Children.
            if (_address != null)
            {
                Children.Remove(_address);
            }

            // A null or empty road name hides the view through the converter, and "Main St" shows
            // it.
            SetBinding(IsVisibleProperty, new Binding("CurrentRoadName", BindingMode.OneWay,
                new Helpers.GenericFunctionConverter((currentRoadName) => ShowShowCurrentRoadNameBox((System.String)currentRoadName))));

            _address = new AutoFitLabel
            {
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.SemiBoldStyle, StyleHelper.UIElementType.Label),
                FontSize = 20,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(1, 1, 1, 1)
            };
            // Text and color both follow the binding context, so a road name change or a palette
            // change updates the label without rebuilding it.
            _address.SetBinding(Label.TextProperty, "CurrentRoadName");
            _address.SetBinding(Label.TextColorProperty, $"{BaseViewModel.CurrentPalettePropertyName}.{nameof(IColorScheme.NavigationBarForeground)}");

            // Added last so the label draws above both background boxes.
            Children.Add(
                _address,
                Constraint.Constant(0.0),
                Constraint.Constant(0.0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

        }

       /// <summary>
       /// A whitespace-only name still returns true and keeps the box visible.
       /// </summary>
       public bool ShowShowCurrentRoadNameBox(string currentRoadName)
        {
            if (string.IsNullOrEmpty(currentRoadName))
            {
                return false;
            }
            return true;
        }

        private void BindBackgroundColor()
        {
            _outterBackgroundBoxView.SetBinding(BoxView.ColorProperty, $"{BaseViewModel.CurrentPalettePropertyName}.{nameof(IColorScheme.Blue)}");
            _outterBackgroundBoxView.SetBinding(BackgroundColorProperty, $"{BaseViewModel.CurrentPalettePropertyName}.{nameof(IColorScheme.Blue)}");

            // With IsSafetyMode true, the path becomes "<palette>.DestinationBoxBackgroundSafety";
            // otherwise it uses the map-view entry.
            var schemeProperty = IsSafetyMode ? nameof(IColorScheme.DestinationBoxBackgroundSafety) : nameof(IColorScheme.DestinationBoxBackgroundMapView);

            _backgroundBoxView.SetBinding(BoxView.ColorProperty, $"{BaseViewModel.CurrentPalettePropertyName}.{schemeProperty}");
            _backgroundBoxView.SetBinding(BackgroundColorProperty, $"{BaseViewModel.CurrentPalettePropertyName}.{schemeProperty}");
        }

        /// <summary>
        /// Assigns the scheme to the view model that the color bindings point at.
        /// </summary>
        public void UpdateColors(IColorScheme scheme)
        {
            _viewModel.CurrentPalette = scheme;
        }
    }
}
