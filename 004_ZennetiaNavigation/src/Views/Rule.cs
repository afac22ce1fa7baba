/*
 * Draws a thin divider as a BoxView inside an AbsoluteLayout. The line is offset by padding from
 * the top or left edge, and the layout reserves padding + padding2 + thickness along the other
 * axis. With the defaults (8, -1, .5), padding2 becomes 8 and the rule is 16.5 units tall.
 */
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class Rule : AbsoluteLayout
    {
        public enum RuleOrientation
        {
            Horizontal,
            Vertical
        }

        public Rule(RuleOrientation orientation = RuleOrientation.Horizontal, double thickness = .5, Color? color = null,
            double padding = 8,
            double padding2 = -1)
        {
            // With no color given, the line is a grey with all three channels at .7.
            var lineView = new BoxView {Color = color ?? new Color(.7)};
            // A negative padding2 means "same as padding", which makes the space on both sides of
            // the line equal.
            if (padding2 < 0)
            {
                padding2 = padding;
            }

            if (orientation == RuleOrientation.Horizontal)
            {
                HorizontalOptions = lineView.HorizontalOptions = LayoutOptions.FillAndExpand;
                lineView.VerticalOptions = LayoutOptions.Center;
                // Width is proportional (1 = full width), while y = padding and the height =
                // thickness stay in absolute units.
                Children.Add(
                    lineView,
                    new Rectangle(0, padding, 1, thickness),
                    AbsoluteLayoutFlags.WidthProportional);

                HeightRequest = padding + padding2 + thickness;
            }
            else
            {
                lineView.HorizontalOptions = LayoutOptions.Center;
                VerticalOptions = lineView.VerticalOptions = LayoutOptions.FillAndExpand;
                // This mirrors the horizontal case: x = padding and the width = thickness, with a
                // proportional full height.
                Children.Add(
                    lineView,
                    new Rectangle(padding, 0, thickness, 1),
                    AbsoluteLayoutFlags.HeightProportional);

                WidthRequest = padding + padding2 + thickness;
            }
        }
    }
}
