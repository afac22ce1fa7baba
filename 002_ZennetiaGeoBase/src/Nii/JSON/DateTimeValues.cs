using System;
using System.Globalization;

namespace Zennetia.GeoBase.Nii.JSON
{
	/// <summary>
	/// A calendar date held as a JSON value; only the date part of the DateTime counts.
	/// </summary>
	internal struct Date
	{
		public readonly DateTime Value;

		public Date(DateTime value)
		{
			Value = value.Date;
		}

		public string ToString(string format)
		{
			return Value.ToString(format, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A time of day held as a JSON value; formats read the time part of the DateTime.
	/// </summary>
	internal struct Time
	{
		public readonly DateTime Value;

		public Time(DateTime value)
		{
			Value = value;
		}

		public string ToString(string format)
		{
			return Value.ToString(format, CultureInfo.InvariantCulture);
		}
	}
}
