using Zennetia.Navigation.Helpers;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>A titled row of toggle buttons, as the map control box shows its options.</summary>
    public class ButtonBar : StackLayout
    {
        public ButtonBar(string title, params CustomButton[] buttons)
        {
            // Spacing is scaled to the screen, like the row's below.
            Spacing = UISizeManager.ScaledY(4);
            var label = new Label
            {
                Text = title,
                Style = StyleHelper.GetStyle(StyleHelper.FontStyle.SemiBoldStyle, StyleHelper.UIElementType.Label),
            };
            // The colour binds to CurrentPalette.DarkText on the inherited binding context. Under
            // a context without that path, the label keeps its default colour.
            label.SetBinding(Label.TextColorProperty, "CurrentPalette.DarkText");
            Children.Add(label);
            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = UISizeManager.ScaledX(12) };
            // The buttons appear left to right in the order passed.
            foreach (var button in buttons) row.Children.Add(button);
            Children.Add(row);
        }
    }
}
