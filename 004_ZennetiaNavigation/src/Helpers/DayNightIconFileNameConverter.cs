/*
 * Binding converter that picks the day or night variant of an icon file name. The base name comes
 * from a delegate called on every conversion, so it can change between calls. The bound value is
 * the target NightMode. Night variants carry "_night" before the extension.
 */
using System;
using System.Globalization;
using System.IO;
using Zennetia.Navigation.Types;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
	public class DayNightIconFileNameConverter : IValueConverter
	{
		private Func<string> _funcGetCurrentImageFileName;

		public DayNightIconFileNameConverter(Func<string> funcGetCurrentImageFileName)
		{
			_funcGetCurrentImageFileName = funcGetCurrentImageFileName;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var currentImageFileName = _funcGetCurrentImageFileName();
			// A blank file name or a value that is not a NightMode returns the name from the
			// delegate unchanged.
			if (!string.IsNullOrWhiteSpace(currentImageFileName) && value is NightMode)
			{
				NightMode targetNightMode = (NightMode)value;

				// file name extension
				string extension = Path.GetExtension(currentImageFileName);
				string suffix_day = extension;
				string suffix_night = "_night" + extension;
				if (targetNightMode == NightMode.Day)
				{
					// Day mode strips the night suffix, for example "turn_night.png" becomes
					// "turn.png"; a name without the suffix is returned as is.
					if (currentImageFileName.EndsWith(suffix_night, StringComparison.OrdinalIgnoreCase))
					{
						currentImageFileName = currentImageFileName.Replace(suffix_night, suffix_day);
					}
				}
				else
				{
					// Any mode other than Day, Auto included, adds the suffix: "turn.png" loses
					// its ".png" and becomes "turn_night.png". A name that already ends in the
					// suffix is left alone.
					if (!currentImageFileName.EndsWith(suffix_night, StringComparison.OrdinalIgnoreCase))
					{
						currentImageFileName = currentImageFileName.Substring(0, currentImageFileName.Length - suffix_day.Length) + suffix_night;
					}
				}
			}
			return currentImageFileName;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
