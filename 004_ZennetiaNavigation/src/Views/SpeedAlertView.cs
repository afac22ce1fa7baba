/*
 * Shows the current speed and the speed limit as two stacked badges whose colours reflect an
 * alert's severity. A bindable CurrentSpeedAlert property is bound to a SpeedAlertViewModel that
 * the constructor creates, and its change handler fades the view in or out, writes the speed and
 * limit, and recolours the speed badge. CreateSpeedView builds each badge as a one-row grid that
 * layers a background box, a title and a number. Visibility changes are reported through
 * VisibilityChanged, and taps anywhere on the view raise Tapped.
 */
using System;
using System.Runtime.CompilerServices;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.ViewModels;
using SpeedLevel = Zennetia.Navigation.Alerts.SpeedAlert.SpeedLevel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Zennetia.Navigation.Views
{
    public class SpeedAlertView : Grid
    {
        private readonly Label _speedLimit;
        /// <summary>
        /// Both events start with empty handlers, so they can be invoked without a null check even
        /// when nobody subscribes.
        /// </summary>
        public event Action<bool> VisibilityChanged = isVisible => { };
        public event Action Tapped = () => { };

        /// <summary>
        /// Item1 is the speed badge's title label, Item2 its number label and Item3 its background
        /// box.
        /// </summary>
        private readonly (Label, Label, BoxView) _current;
        private static readonly Color __titleDarkColor = Color.Black;

        public SpeedAlert CurrentSpeedAlert
        {
            get { return ((SpeedAlert) GetValue(CurrentSpeedAlertProperty)); }
            set { SetValue(CurrentSpeedAlertProperty, value); }
        }

        /// <summary>
        /// The handler runs only when the value changes; the default is null, so binding a null
        /// alert never invokes it.
        /// </summary>
        public static BindableProperty CurrentSpeedAlertProperty = BindableProperty.Create(
            nameof(CurrentSpeedAlert),
            typeof(SpeedAlert),
            typeof(SpeedAlertView),
            default(SpeedAlert),
            BindingMode.OneWay,
            propertyChanged : OnCurrentSpeedAlertChanged);

        public static void OnCurrentSpeedAlertChanged(BindableObject sender, object oldValue, object newValue)
        {
            if (!(sender is SpeedAlertView alertView)) return;

            // A null or non-SpeedAlert value hides the view and leaves the previous texts and
            // colours in place.
            if (!(newValue is SpeedAlert alert))
            {
                alertView.FadeTo(0, 250);
                alertView.IsVisible = false;
                return;
            }

            // IsActive decides visibility, but the texts and colours below are updated even for an
            // inactive alert.
            alertView.FadeTo(alert.IsActive ? 1 : 0, 250);
            alertView.IsVisible = alert.IsActive;

            alertView._current.Item2.Text = alert.Speed.ToString();
            alertView._current.Item2.TextColor = SeverityToSpeedColor(alert.Severity);
            alertView._current.Item1.TextColor = SeverityToTitleColor(alert.Severity);
            alertView._current.Item3.Color = SeverityToBackgroundColor(alert.Severity);

            alertView._speedLimit.Text = alert.Limit.ToString();
        }

        /// <summary>
        /// Warn maps to RGB 254,205,45, Alert to 213,43,30, and any other level to 10,196,111.
        /// </summary>
        private static Color SeverityToBackgroundColor(SpeedLevel severity)
        {
            switch (severity)
            {
                case SpeedLevel.Warn:
                    return Color.FromRgb(254, 205, 45);

                case SpeedLevel.Alert:
                    return Color.FromRgb(213, 43, 30);

                default:
                    return Color.FromRgb(10, 196, 111);
            }
        }

        /// <summary>
        /// Only Warn gets black speed text; every other level uses white.
        /// </summary>
        private static Color SeverityToSpeedColor(SpeedLevel severity)
        {
            switch (severity)
            {
                case SpeedLevel.Warn:
                    return Color.Black;
                default:
                    return Color.White;
            }
        }

        private static Color SeverityToTitleColor(SpeedLevel severity)
        {
            switch (severity)
            {
                case SpeedLevel.Warn:
                    return __titleDarkColor;
                default:
                    return Color.White;
            }
        }

        public SpeedAlertView()
        {
            BindingContext = new SpeedAlertViewModel();
            RowSpacing = 0;

            // Only the number label of the limit badge is kept; its white background and black
            // number are never changed afterwards.
            var (limit, _, limitLabel, _) = CreateSpeedView(Color.White, Color.Black, "/silverlight/status_string/limit");

            _speedLimit = limitLabel;
            Children.Add(limit, 0, 0);

            // Crimson and white are only the starting colours; the change handler replaces them by
            // severity when the first alert arrives.
            var (speed, speedTitleLabel, speedLabel, background) =
                CreateSpeedView(Color.Crimson, Color.White, "word/speed");
            _current = (speedTitleLabel, speedLabel, background);
            speed.Margin = new Thickness(0, 4, 0, 0);
            Children.Add(speed, 0, 1);

            SetBinding(
                CurrentSpeedAlertProperty,
                new Binding(SpeedAlertViewModel.CurrentSpeedAlertPropertyName)
            );

            // This call runs after SetBinding so the view starts hidden when the bound alert stays
            // null and the change handler never fires.
            UpdateVisibility();

            AutomationId = "SpeedAlertView.SpeedAlertView";
            _current.Item2.AutomationId = "SpeedAlertView.Speed";
            _speedLimit.AutomationId = "SpeedAlertView.SpeedLimit";

            // Subscribed after UpdateVisibility, so the initial visibility setting does not raise
            // VisibilityChanged.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != "IsVisible") return;
                VisibilityChanged(IsVisible);
            };

            var gesture = new TapGestureRecognizer
            {
                Command = new Command(() => Tapped())
            };

            GestureRecognizers.Add(gesture);
        }

        (View, Label, Label, BoxView) CreateSpeedView(Color backgroundColor, Color textColor, string title)
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        // The single row has a fixed height of BadgeButton.DefaultSize, so the
                        // badge keeps that height whatever its font size.
                        Height = new GridLength(BadgeButton.DefaultSize, GridUnitType.Absolute),
                    }
                },
            };

            // The box and both labels are input-transparent, so a tap reaches the outer view's
            // TapGestureRecognizer.
            var box = new SuperBoxView
            {
                Opacity = 0.8,
                InputTransparent = true,
                BorderRadius = 5,
                HasShadow = true,
                Color = backgroundColor,
            };

            // The number shows "130" until the change handler writes the alert's speed or limit
            // into it.
            var currentGroup = new Label
            {
                Text = "130",
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label),
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading, true),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                TextColor = textColor,
                InputTransparent = true,
                Margin = new Thickness(0, 8, 0, 0),
            };

            var currentLabel = new Label
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.TinyTiny, true),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent,
                InputTransparent = true,
                Margin = new Thickness(0, 2, 0, 0),
                TextColor = __titleDarkColor,
            };

            UIHelper.BindText(currentLabel, title);

            // All three views share cell 0,0, and later children draw on top: the box first, then
            // the title, then the number.
            grid.Children.Add(box, 0, 0);
            grid.Children.Add(currentLabel, 0, 0);
            grid.Children.Add(currentGroup, 0, 0);
            
            return (grid, currentLabel, currentGroup, box);
        }

        public void UpdateVisibility()
        {
            // A null alert counts as hidden; otherwise the alert's IsActive flag decides.
            var alertIsVisible = CurrentSpeedAlert != null && CurrentSpeedAlert.IsActive;

            this.FadeTo(alertIsVisible ? 1 : 0, 250);
            IsVisible = alertIsVisible;
        }
    }
}
