/*
 * Wraps a delegate as a one-way Xamarin.Forms value converter. Convert hands only the bound value
 * to the delegate and ignores target type, parameter and culture. ConvertBack throws
 * NotSupportedException, so any write-back through a two-way binding fails.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    public class GenericFunctionConverter : IValueConverter
    {
        Func<object, object> _conversionFunc;

        public GenericFunctionConverter(Func<object, object> conversionFunc)
        {
            _conversionFunc = conversionFunc;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _conversionFunc.Invoke(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
