using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>
    /// Shows an int setting as text in units of the scale (IntConverter(1024) shows bytes as
    /// kilobytes) and turns typed text back into the setting. Text that is not a whole number,
    /// or a number the int setting can't hold, is refused: the setting keeps its value.
    /// </summary>
    public class IntConverter : IValueConverter
    {
        readonly int _scale;

        public IntConverter(int scale = 1)
        {
            _scale = scale;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int number ? (number / _scale).ToString(culture) : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!int.TryParse(value as string, NumberStyles.Integer, culture, out var number))
                return null;
            try
            {
                return checked(number * _scale);
            }
            catch (OverflowException)
            {
                return null;
            }
        }
    }
}
