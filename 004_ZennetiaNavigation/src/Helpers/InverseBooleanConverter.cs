using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>Binds to the opposite of a boolean, e.g. a warning shown while a permission is off.</summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }
}
