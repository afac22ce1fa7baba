using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>True when the value is null (or, inverted, when it is not).</summary>
    public class IsNullConverter : IValueConverter
    {
        readonly bool _invert;

        public IsNullConverter(bool invert = false)
        {
            _invert = invert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value == null) != _invert;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>True when the sequence is null or empty (the parameter true; false inverts it).</summary>
    public class IEnumerableToIsEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isEmpty = !(value is IEnumerable items) || !items.GetEnumerator().MoveNext();
            return parameter is bool whenEmpty && !whenEmpty ? !isEmpty : isEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
