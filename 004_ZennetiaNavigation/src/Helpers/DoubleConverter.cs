using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>
    /// Shows a double setting as text and turns typed text back into it; text that is not a
    /// number is refused, and the setting keeps its value.
    /// </summary>
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double number ? number.ToString(culture) : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return double.TryParse(value as string, NumberStyles.Float, culture, out var number) && !double.IsInfinity(number)
                ? number
                : null;
        }
    }
}
