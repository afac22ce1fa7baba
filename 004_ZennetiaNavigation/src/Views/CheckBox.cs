/*
 * A tappable check box made of three icon-font labels stacked at the same origin, plus a message
 * label to their right. Tapping flips IsChecked. Every change of IsChecked, whether through the
 * setter or a binding, runs Update. Update fades Fill and Check in when the box is checked and out
 * when it is not. Box is never faded, so it stays visible in every state.
 */
using FFImageLoading.Svg.Forms;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Helpers.Extensions;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class CheckBox : AbsoluteLayout
    {
        /// <summary>
        /// Two-way by default, so a tap that flips the value writes back to a bound source. The
        /// false default matches the fade-out of Fill and Check during construction.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
                                                                                            null, null, null, null, null);

        internal readonly Label Check;
        internal readonly Label Fill;
        internal readonly Label MessageLabel;
        internal readonly Label Box;

        public bool IsChecked
        {
            get => (bool) GetValue(IsCheckedProperty);
            set
            {
                SetValue(IsCheckedProperty, value);
                Update();
            }
        }

        public CheckBox()
        {
            // This scaled width is reused as the horizontal offset of MessageLabel, so the message
            // starts past the stacked icons.
            var height = UISizeManager.ScaledX(25);
            Check = new Label
            {
                Text = "\uF0C8",
                FontFamily = "fontawesome",
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Medium),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center
            };
            Fill = new Label
            {
                Text = "\uF14A",
                FontFamily = "fontawesome",
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Medium),
                VerticalOptions = LayoutOptions.End
            };
            Box = new Label
            {
                Text = "\uF096",
                FontFamily = "fontawesome",
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Medium),
                VerticalOptions = LayoutOptions.End
            };
            MessageLabel = new Label
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Small)
            };

            // Children added later draw on top, so Box sits above Fill, and Fill sits above Check,
            // all at the top-left corner.
            Children.Add(Check, Point.Zero);
            Children.Add(Fill, Point.Zero);
            Children.Add(Box, Point.Zero);
            
            var positionX = height;
            Children.Add(MessageLabel, new Point(positionX, 0));

            // Fill and Check start faded to 0 so the first look matches the unchecked default.
            // Update later uses a shorter duration of 100 instead of 250.
            Fill.ProxyFadeTo(0, 250);
            Check.ProxyFadeTo(0, 250);

            // The toggle goes through the IsChecked setter, so a single tap runs Update and pushes
            // the new value to any two-way bound source.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(view => { IsChecked = !IsChecked; })
            });
        }
        
        protected override void OnPropertyChanged(string propertyName)
        {
            // Bindings and direct SetValue calls bypass the IsChecked setter, so this check is
            // what refreshes the icons when the value changes from outside.
            if (propertyName == IsCheckedProperty.PropertyName)
            {
                Update();
            }
            base.OnPropertyChanged(propertyName);
        }

        private void Update()
        {
            if (IsChecked)
            {
                Fill.ProxyFadeTo(1, 100);
                Check.ProxyFadeTo(1, 100);
            }
            else
            {
                Fill.ProxyFadeTo(0, 100);
                Check.ProxyFadeTo(0, 100);
            }
        }
    }
}
