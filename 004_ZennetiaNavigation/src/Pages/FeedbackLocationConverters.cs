using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;
using Zennetia.GeoBase.Addresses;
using Zennetia.Navigation.Feedback;

namespace Zennetia.Navigation.Pages
{
    /// <summary>Whether a list of feedback is empty: ValueIfEmpty when it is (or there is none), else the opposite.</summary>
    public class EmptyFeedbackToBooleanConverter : IValueConverter
    {
        public bool ValueIfEmpty { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isEmpty = !(value is IEnumerable items) || !items.GetEnumerator().MoveNext();
            return isEmpty ? ValueIfEmpty : !ValueIfEmpty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A feedback location's address (its JSON) on one line; the "no address" text when it has none.</summary>
    public class FeedbackLocationSingleLineAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is string json && !string.IsNullOrWhiteSpace(json))
                    return AddressFormatter.Default.GetLongLineForm(FormattedAddress.FromJson(json).AddressData, CultureInfo.CurrentCulture.Name);
            }
            catch (Exception)
            {
                // Address JSON that cannot be read shows as no address, as on the edit page.
            }
            return Zennetia.Navigation.Platform.Translate("feedback/edit/no_address");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
