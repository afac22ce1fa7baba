/*
 * Value converter for XAML bindings that turns a bool into one of two configurable grid lengths,
 * so a row or column can collapse or resize from a bound flag. Both lengths default to Auto until
 * set.
 */
using System;
using System.Globalization;
using Zennetia.Navigation.Logging;
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
	public class BooleanToGridLengthConverter : IValueConverter
	{
		// ReSharper disable once InconsistentNaming
		public static readonly GridLength DefaultGridLength = new GridLength(1, GridUnitType.Auto);

		/// <summary>
		/// With both lengths left at Auto, the converter changes nothing until TrueGridLength or
		/// FalseGridLength is set, usually from XAML.
		/// </summary>
		public BooleanToGridLengthConverter()
		{
			TrueGridLength = DefaultGridLength;
			FalseGridLength = DefaultGridLength;
		}

		public GridLength TrueGridLength { get; set; }
		public GridLength FalseGridLength { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is bool isTrueBool)
			{
				return isTrueBool ? TrueGridLength : FalseGridLength;
			}

			// Null or any non-bool value is logged and treated like false rather than throwing.
			Logger.Log("Input to BooleanToGridLengthConverter is not a boolean.");
			return FalseGridLength;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
