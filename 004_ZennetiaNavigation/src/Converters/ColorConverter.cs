using System;
using System.Globalization;
using Xamarin.Forms;

namespace Zennetia.Navigation.Converters
{
    /// <summary>A colour made more or less opaque (alpha times a factor) and lighter or darker (luminosity plus a step).</summary>
    public class ColorConverter : IValueConverter
    {
        readonly double _alphaFactor;
        readonly double _luminosityStep;

        public ColorConverter(double alphaFactor, double luminosityStep)
        {
            _alphaFactor = alphaFactor;
            _luminosityStep = luminosityStep;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Color color)) return value;
            var luminosity = Math.Max(0, Math.Min(1, color.Luminosity + _luminosityStep));
            return color.WithLuminosity(luminosity).MultiplyAlpha(_alphaFactor);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
