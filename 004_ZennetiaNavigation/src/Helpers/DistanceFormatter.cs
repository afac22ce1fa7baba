using System;
using System.Globalization;
using TinyIoC;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>
    /// A distance as the driver reads it, in the distance units set (metric, or miles with feet or
    /// yards), through GeoBase's distance formatting. As a binding converter it reads radians, or
    /// metres when made for metres.
    /// </summary>
    public class DistanceFormatter : IValueConverter, IDistanceFormatter
    {
        readonly bool _valuesInRadians;

        public DistanceFormatter(bool valuesInRadians)
        {
            _valuesInRadians = valuesInRadians;
        }

        static UnitSystem Units =>
            TinyIoCContainer.Current.TryResolve(out IPreferenceService preferences) ? preferences.DistanceUnits : UnitSystem.Metric;

        public string Format(object value)
        {
            if (value == null) return string.Empty;
            var amount = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var radians = _valuesInRadians ? amount : MathUtil.UnitsToRadians(amount, DistanceUnit.METERS);
            return GeoBase.Navigation.DistanceFormatter.Format(radians, Units);
        }

        public string Format(IPreferenceService preferences, double distanceInMeters)
        {
            return GeoBase.Navigation.DistanceFormatter.Format(MathUtil.UnitsToRadians(distanceInMeters, DistanceUnit.METERS), preferences.DistanceUnits);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Format(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A time to go as the driver reads it: "1 h 05 min", "12 min".</summary>
    public class TimeSpanFormatter : IValueConverter, ITimeSpanFormatter
    {
        public string Format(object value)
        {
            if (!(value is TimeSpan time)) return string.Empty;
            var minutes = (int)Math.Round(time.TotalMinutes);
            return minutes >= 60 ? $"{minutes / 60} h {minutes % 60:00} min" : $"{minutes} min";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Format(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
