using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>
    /// A box with rounded corners, an optional border and shadow, or a circle.
    /// </summary>
    public class SuperBoxView : BoxView
    {
        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(SuperBoxView), 0.0);

        public double BorderRadius
        {
            get => (double)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public double BorderWidth { get; set; }

        public Color BorderColor { get; set; } = Color.Transparent;

        public bool HasShadow { get; set; }

        public bool IsCircle { get; set; }
    }
}
