using System;
using System.Globalization;
using Zennetia.Navigation.Locale;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
	/// <summary>
	/// Binding converter that translates a fixed text key into the bound locale; any bound value
	/// that is not a LocaleType returns the key unchanged, untranslated.
	/// </summary>
	public class TextTranslator : IValueConverter
	{
		private string _text;

		public TextTranslator(string text)
		{
			_text = text;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is LocaleType localeValue)
			{
				return Platform.Translate(_text, localeValue);
			}

			return _text;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
