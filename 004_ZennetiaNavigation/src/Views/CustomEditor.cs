/*
 * Extends Editor with a bindable placeholder text and a bindable placeholder color. Each has a CLR
 * wrapper that reads and writes the bindable value directly, and both bind two-way by default.
 */
using Zennetia.Navigation.Colors;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class CustomEditor : Editor
    {
        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(CustomEditor), string.Empty, BindingMode.TwoWay,
                                                                                            null, null, null, null, null);

        /// <summary>
        /// The default is read from the current palette only once, when the static field is
        /// initialized. A later palette change does not alter the default for controls created
        /// afterwards.
        /// </summary>
        public static readonly BindableProperty CustomPlaceholderColorProperty = BindableProperty.Create(nameof(CustomPlaceholderColor), typeof(Color), typeof(CustomEditor), ColorPalette.CurrentPalette.DarkText, BindingMode.TwoWay,
                                                                                            null, null, null, null, null);

        public string PlaceholderText
        {
            get => (string) GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        public Color CustomPlaceholderColor
        {
            get => (Color)GetValue(CustomPlaceholderColorProperty);
            set => SetValue(CustomPlaceholderColorProperty, value);
        }
    }
}
