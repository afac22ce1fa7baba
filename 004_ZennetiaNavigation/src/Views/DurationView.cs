/*
 * Shows a navigation ETA as two labels, one for distance and one for time, and lays them out
 * either side by side or stacked. The constructor builds both labels once. Each label's text is
 * bound to a NavigationStatus value on the given view model through the supplied formatter, and
 * its text colour is bound to the named property. ConfigHorizontalLayout or ConfigVerticalLayout
 * must be called afterwards to place the labels. Each call sets the requested height and replaces
 * Content with a new Grid holding the same two labels.
 */
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class DurationView : ContentView
    {
        #region Constructors

        /// <summary>
        /// The two automation id arguments default to empty strings, and a blank one leaves that
        /// label's AutomationId unset. textColorPropertyName is a binding path, not a colour value.
        /// </summary>
        public DurationView(GuidanceViewModel viewModel, DistanceFormatter distanceFormatter, TimeSpanFormatter timeSpanFormatter, string textColorPropertyName, string automationIdDistance = "", string automatoionIdTime = "")
        {
            // Both labels share this one extra-large font size, so their text lines up in either
            // layout.
            var fontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ExtraLarge, true);
            // The view model becomes the view's binding context, which the labels inherit once
            // they sit inside Content. The colour bindings below rely on this.
            BindingContext = viewModel;
            _distance = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = fontSize,
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label)
            };

            if (!string.IsNullOrWhiteSpace(automationIdDistance))
            {
                _distance.AutomationId = automationIdDistance;
            }
            
            // The view model is also passed as the explicit binding source. So the distance text
            // resolves against it even before the label has a parent, and the formatter turns the
            // raw value into display text.
            _distance.SetBinding(Label.TextProperty, new Binding("NavigationStatus.EtaDistanceRadians", BindingMode.Default, distanceFormatter, null, null, viewModel));
            // This binding has no explicit source, so it resolves against the binding context the
            // label inherits.
            _distance.SetBinding(Label.TextColorProperty, textColorPropertyName);

            _time = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = fontSize,
            };

            if (!string.IsNullOrWhiteSpace(automatoionIdTime))
            {
                _time.AutomationId = automatoionIdTime;
            }

            // The time text uses the same pattern as the distance text, with the view model as
            // explicit source and the time-span formatter as converter.
            _time.SetBinding(Label.TextProperty, new Binding("NavigationStatus.EtaTime", BindingMode.Default, timeSpanFormatter, null, null, viewModel));
            _time.SetBinding(Label.TextColorProperty, textColorPropertyName);
        }

        #endregion

        #region Private methods

        private void CreateLayout(double height, bool isHorizontalLayout)
        {
            if (isHorizontalLayout)
            {
                CreateHorizontalLayout(height);
            }
            else
            {
                CreateVerticalLayout(height);
            }
        }

        /// <summary>
        /// HeightRequest is set before the Grid is built, so the view asks for the same height that
        /// the Grid's single row uses.
        /// </summary>
        public void ConfigHorizontalLayout(double height)
        {
            HeightRequest = height;
            CreateHorizontalLayout(height);
        }

        public void ConfigVerticalLayout(double height)
        {
            HeightRequest = height;
            CreateVerticalLayout(height);
        }

        /// <summary>
        /// With a positive height, the labels share one row of exactly that height and sit in two
        /// auto-width columns: distance on the left, time on the right. A height of zero or less
        /// clears Content, so nothing is shown.
        /// </summary>
        private void CreateHorizontalLayout(double height)
        {
            if (height > 0)
            {
                var child = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = UISizeManager.ScaledY(5),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions =
                        new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                    },
                    RowDefinitions =
                        new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(height, GridUnitType.Absolute)},
                    }
                };

                child.Children.Add(_distance, 0, 0);
                child.Children.Add(_time, 1, 0);

                Content = child;
            }
            else
            {
                Content = null;
            }
        }

        /// <summary>
        /// With a positive height, the view is split into two equal absolute rows, for example 80
        /// becomes two rows of 40 each. Distance goes on top and time below in one auto-width
        /// column. A scaled padding is applied on the right and bottom only. A height of zero or
        /// less clears Content.
        /// </summary>
        public void CreateVerticalLayout(double height)
        {
            if (height > 0)
            {
                var padding = UISizeManager.ScaledY(5);
                var sizeForSubViews = height / 2;
                var child = new Grid
                {
                    Padding = new Thickness(0, 0, padding, padding),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions =
                        new ColumnDefinitionCollection
                        {
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)},
                        },
                    RowDefinitions =
                        new RowDefinitionCollection
                        {
                            new RowDefinition {Height = new GridLength(sizeForSubViews, GridUnitType.Absolute)},
                            new RowDefinition {Height = new GridLength(sizeForSubViews, GridUnitType.Absolute)}
                        }
                };

                child.Children.Add(_distance, 0, 0);
                child.Children.Add(_time, 0, 1);

                Content = child;
            }
            else
            {
                Content = null;
            }
        }

        #endregion

        #region Fields

        private Label _distance;
        private Label _time;

        #endregion
    }
}
