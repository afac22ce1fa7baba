/*
 * Shows a route message from the navigation view model beside an optional status icon, either a
 * spinning busy indicator or a glyph label drawn from a font. The message's text, size and color
 * come from bindings on the view model, as does the icon type. The caller supplies the color's
 * binding path. Changes to the icon type flow through OnPropertyChanged to
 * SetIconViewVisibilities. When a glyph is needed, that method rebuilds the glyph label through
 * FillIconView. The glyph's font size is the message size scaled by ConvertFontSize.
 */
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class MessagePanel : RelativeLayout
    {
        public enum IconType
        {
            None = 0,
            Busy = 1,
            Exclamation= 2,
            Flag= 3
        }
        public static readonly BindableProperty IconTypeProperty = BindableProperty.Create(nameof(MyIconType), typeof(IconType), typeof(MessagePanel), IconType.None, BindingMode.OneWay);
        public IconType MyIconType
        {
            get { return (IconType)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }
        /// <summary>
        /// Glyph shown by _img; it keeps its last value while the icon type is Busy or None.
        /// </summary>
        private BadgeButton.BadgeButtonGlyph _imgType = BadgeButton.ExclamationTriangle;
        private readonly NavigationViewModel _viewModel;
        private RelativeLayout _iconView;
        private ActivityIndicator _busyIndicator;
        private Label _img;
        private Label _message;
        /// <summary>
        /// Binding path into the view model for the foreground color, shared by the message, the
        /// glyph and the busy indicator.
        /// </summary>
        private string _foreColorSrc;
        public MessagePanel(NavigationViewModel viewModel, string foreColorSrc)
        {
            var hpadding = UISizeManager.ScaledX(7);
            var rhpadding = UISizeManager.ScaledX(5);
            var vpadding = UISizeManager.ScaledY(1);
            var columnpadding = UISizeManager.ScaledX(5);
            _viewModel = viewModel;
            BindingContext = viewModel;
            // Touches pass through the panel to whatever lies beneath it.
            InputTransparent = true;
            _foreColorSrc = foreColorSrc;
            _message = new Label
            {
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.SemiBoldStyle, StyleHelper.UIElementType.Label),
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.Transparent,
            };
            _message.SetBinding(Label.TextColorProperty,foreColorSrc);
            _message.SetBinding(Label.TextProperty, "RouteMessage");
            _message.SetBinding(Label.FontSizeProperty, "RouteMessageSize");
            _iconView = new RelativeLayout
            {
                VerticalOptions = LayoutOptions.Center,
            };
            _busyIndicator = new ActivityIndicator
            {
                IsRunning = true,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 1,
                IsVisible = false
            };
            _busyIndicator.SetBinding(ActivityIndicator.ColorProperty, _foreColorSrc);

            // Runs before the icon-type binding below so that _img and _busyIndicator already
            // exist when a bound value reaches SetIconViewVisibilities.
            FillIconView();

            var grid = new Grid
            {
                Padding = new Thickness(hpadding, vpadding, rhpadding, vpadding),
                ColumnSpacing = columnpadding,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(50,GridUnitType.Auto)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)}
                }
            };
            this.SetBinding(IconTypeProperty, "RouteMessageIconType");
            // The grid fills the whole panel: its origin is at zero and its size tracks the
            // parent's width and height.
            Children.Add(grid,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height)
            );
            grid.Children.Add(_iconView, 0, 0);
            grid.Children.Add(_message, 1, 0);
        }

        public void SetTextSize(double textSize)
        {
            _viewModel.RouteMessageSize = textSize;
            // Both branches end up rebuilding the glyph label, because for Exclamation and Flag
            // SetIconViewVisibilities calls FillIconView itself.
            if (MyIconType == IconType.Exclamation || MyIconType == IconType.Flag)
            {
                SetIconViewVisibilities();
            }
            else
            {
                FillIconView();
                SetIconViewVisibilities();
            }
        }

        private void FillIconView()
        {
            // On the first call _img is still null and nothing has been added, so removal is
            // skipped; later calls drop the old children before fresh ones are added.
            if (_iconView.Children.Count > 0)
            {
                _iconView.Children.Remove(_busyIndicator);
                _iconView.Children.Remove(_img);
            }
            var imgL = new Label { Text = _imgType.ToString(), FontFamily = BadgeButton.GetFontName(_imgType), HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, IsVisible = false };
            _img = imgL;
            _img.SetBinding(Label.TextColorProperty, _foreColorSrc);
            _img.SetBinding(Label.FontSizeProperty, new Binding("RouteMessageSize",converter:new GenericFunctionConverter(ConvertFontSize)));
            _iconView.Children.Add(_img, Constraint.Constant(0), Constraint.Constant(0));
            // The busy indicator is square, with each side equal to the glyph label's height, so
            // it has to be re-added against each new label.
            _iconView.Children.Add(_busyIndicator,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    widthConstraint: Constraint.RelativeToView(_img, (p, v) => v.Height),
                    heightConstraint: Constraint.RelativeToView(_img, (p, v) => v.Height)
            );
        }

        /// <summary>
        /// Picks which icon to show from MyIconType; None, or any value outside the enum, hides
        /// both.
        /// </summary>
        private void SetIconViewVisibilities()
        {
            if (MyIconType == IconType.Busy)
            {
                _busyIndicator.IsVisible = true; 
                _img.IsVisible = false;
            }
            else if(MyIconType == IconType.Exclamation || MyIconType == IconType.Flag)
            {
                if (MyIconType == IconType.Exclamation)
                {
                    _imgType = BadgeButton.ExclamationTriangle;
                }
                else
                {
                    _imgType = BadgeButton.Flag;
                }
                FillIconView();
                _busyIndicator.IsVisible = false;
                _img.IsVisible = true;
            }
            else
            {
                _busyIndicator.IsVisible = false; 
                _img.IsVisible = false;
            }
        }

        /// <summary>
        /// Scales the bound message size for the glyph: 1.2 times for the exclamation triangle and
        /// 1.8 times for any other glyph, so a size of 10 gives 12 or 18. Expects a boxed double.
        /// </summary>
        public object ConvertFontSize(object val)
        {
            return (double)val * (_imgType == BadgeButton.ExclamationTriangle? 1.2: 1.8);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Reacting here covers both direct sets of MyIconType and updates arriving through the
            // RouteMessageIconType binding.
            if (propertyName == IconTypeProperty.PropertyName)
                SetIconViewVisibilities();
            base.OnPropertyChanged(propertyName);
        }

        public void UpdateColors(IColorScheme palette)
        {
            // No color is set on the views directly; they read their colors through bindings on
            // the view model.
            _viewModel.CurrentPalette = palette;
        }
    }
}
