using System;
using System.Globalization;
using UnitsNet;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using Xamarin.Forms;

namespace Zennetia.Navigation.UI.Converters
{
    /// <summary>
    /// The vehicle settings' converters. Dimensions are kept in metres and weights in kilograms;
    /// the fields show them in the driver's units. Typed text that is not a number, or a negative
    /// number, is refused: the setting keeps its value.
    /// </summary>
    static class DimensionText
    {
        public static bool TryParse(object text, CultureInfo culture, out double number) =>
            double.TryParse(text as string, NumberStyles.Float, culture, out number) && number >= 0 && !double.IsInfinity(number);
    }

    /// <summary>Metres shown in the dimension unit of the preference service given as parameter.</summary>
    public class DimensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var meters = Length.FromMeters(System.Convert.ToDouble(value));
            var shown = ((IPreferenceService)parameter).DimensionUnits == DimensionUnits.ft ? meters.Feet : meters.Meters;
            return Math.Round(shown, 2).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!DimensionText.TryParse(value, culture, out var number))
                return null;
            return ((IPreferenceService)parameter).DimensionUnits == DimensionUnits.ft ? Length.FromFeet(number).Meters : number;
        }
    }

    /// <summary>A unit (DimensionUnits) shown as its translated short name.</summary>
    public class DimensionUnitConverter : IValueConverter
    {
        readonly ITranslator _translator;

        public DimensionUnitConverter(ITranslator translator)
        {
            _translator = translator;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? string.Empty : _translator.Translate(EnumHelper.GetDescription(value, true));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>The translated short name of inches, next to the inches part of a feet-and-inches field.</summary>
    public class ToInchUnitConverter : IValueConverter
    {
        public const string InchesKey = "/objects/units/dimension/inches_short";

        readonly ITranslator _translator;

        public ToInchUnitConverter(ITranslator translator)
        {
            _translator = translator;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => _translator.Translate(InchesKey);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// One dimension edited as whole feet and remaining inches: both halves of the field share
    /// this state, so a change to one keeps the other.
    /// </summary>
    public class MetersToFeetAndInchesConverterState
    {
        public MetersToFeetAndInchesConverterState(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; set; }

        int TotalInches => (int)Math.Round(Length.FromMeters(Meters).Inches);

        public int WholeFeet => TotalInches / 12;

        public int RemainingInches => TotalInches % 12;

        public double ToMeters(int feet, int inches) => Length.FromInches(feet * 12 + inches).Meters;
    }

    /// <summary>The whole-feet half: a whole number of feet, none negative.</summary>
    public class MetersToWholeFeetConverter : IValueConverter
    {
        readonly MetersToFeetAndInchesConverterState _state;

        public MetersToWholeFeetConverter(MetersToFeetAndInchesConverterState state)
        {
            _state = state;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _state.Meters = System.Convert.ToDouble(value);
            return _state.WholeFeet.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!int.TryParse(value as string, NumberStyles.None, culture, out var feet))
                return null;
            _state.Meters = _state.ToMeters(feet, _state.RemainingInches);
            return _state.Meters;
        }
    }

    /// <summary>The inches half: 0 to 11, what is left over after the whole feet.</summary>
    public class MetersToRemainingInchesConverter : IValueConverter
    {
        readonly MetersToFeetAndInchesConverterState _state;

        public MetersToRemainingInchesConverter(MetersToFeetAndInchesConverterState state)
        {
            _state = state;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            _state.Meters = System.Convert.ToDouble(value);
            return _state.RemainingInches.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!int.TryParse(value as string, NumberStyles.None, culture, out var inches) || inches >= 12)
                return null;
            _state.Meters = _state.ToMeters(_state.WholeFeet, inches);
            return _state.Meters;
        }
    }

    /// <summary>
    /// Kilograms shown as a whole number in the weight unit of the preference service given as
    /// parameter. Typed text it refuses converts back to the stored weight, unchanged.
    /// </summary>
    public class RoundedWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mass = Mass.FromKilograms(System.Convert.ToDouble(value));
            var shown = ((IPreferenceService)parameter).WeightUnits == WeightUnits.lb ? mass.Pounds : mass.Kilograms;
            return Math.Round(shown).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var preferences = (IPreferenceService)parameter;
            if (!DimensionText.TryParse(value, culture, out var number))
                return preferences.VehicleWeight;
            return preferences.WeightUnits == WeightUnits.lb ? Mass.FromPounds(number).Kilograms : number;
        }
    }
}
