/*
 * A horizontal warning strip that pairs an icon-font glyph with a text label whose content follows
 * the Text property. Both labels take their text colour, and the strip takes its background colour
 * and opacity, from CurrentPalette paths on the inherited BindingContext, so the look follows the
 * palette that the context exposes. The constructor sets orientation and padding, then BuildUI
 * adds the two children and calls UpdateColor.
 */
using static Zennetia.Navigation.Views.BadgeButton;
using Zennetia.Navigation.Constants;
using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class WarningMessage : StackLayout
    {
        public static readonly BindableProperty TextProperty =
           BindableProperty.Create(
               nameof(Text),
               typeof(string),
               typeof(WarningMessage),
               string.Empty,
               BindingMode.OneWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private void BuildUI()
        {
            // The glyph's Glyph value becomes the icon label's text, and its font name comes from
            // GetFontName, imported statically from BadgeButton.
            BadgeButtonGlyph CurvedAirIconGlyph = new BadgeButtonGlyph("\uE965", "fontzennetia");
            // The requested width is 1.8 times the IconButton font size, so a size of 20 requests
            // a width of 36.
            var DisclaimerMessageIcon = new Label
            {
                Text = CurvedAirIconGlyph.Glyph.ToString(),
                FontFamily = GetFontName(CurvedAirIconGlyph),
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.IconButton, true),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = 2,
                WidthRequest = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.IconButton, true) * 1.8
            };
            DisclaimerMessageIcon.SetBinding(Label.TextColorProperty, new Binding("CurrentPalette.WarningMessageTextColor"));

            var label = new Label
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Subheading, true),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            label.SetBinding(Label.TextColorProperty, new Binding("CurrentPalette.WarningMessageTextColor"));
            // Only the text binding has this control as its source; the colour bindings resolve
            // through BindingContext.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            Children.Add(DisclaimerMessageIcon);
            Children.Add(label);
            UpdateColor();
        }

        public WarningMessage()
        {
            Orientation = StackOrientation.Horizontal;
            Padding = 5;
            BuildUI();
        }

        /// <summary>
        /// Binding Opacity on the layout also fades both child labels, because a layout's opacity
        /// applies to its children too.
        /// </summary>
        public void UpdateColor()
        {
            SetBinding(BackgroundColorProperty, new Binding("CurrentPalette.WarningMessageBackgroundColor"));
            SetBinding(OpacityProperty, new Binding("CurrentPalette.WarningMessageBackgroundOpacity"));
        }
    }
}
