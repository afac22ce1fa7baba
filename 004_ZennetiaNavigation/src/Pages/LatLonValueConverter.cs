/*
 * Converts LatLon values to text for bindings, and parses text back into a LatLon.
 */
using System;
using System.Globalization;
using Zennetia.GeoBase;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
	public class LatLonValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is LatLon)
                return value.ToString();
            // Any other value, including null, throws instead of producing text.
            throw new ArgumentException("Value should be a LatLon.", "value");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new LatLon(value.ToString());
        }
    }
}
