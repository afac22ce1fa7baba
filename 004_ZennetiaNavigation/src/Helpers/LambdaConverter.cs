/*
 * Adapts two delegates into a two-way Xamarin.Forms value converter. Convert passes the bound
 * value to the first delegate and ConvertBack passes it to the second. Target type, parameter and
 * culture are never forwarded.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    public class LambdaConverter : IValueConverter
    {
        readonly Func<object, object> _converterFunc;
        readonly Func<object, object> _convertBackFunc;

        public LambdaConverter(Func<object, object> converterFunc, Func<object, object> convertBackFunc)
        {
            _converterFunc = converterFunc;
            // The two delegates are stored separately, so a null back-conversion delegate only
            // fails when ConvertBack is invoked.
            _convertBackFunc = convertBackFunc;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _converterFunc.Invoke(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _convertBackFunc.Invoke(value);
        }
    }
}
