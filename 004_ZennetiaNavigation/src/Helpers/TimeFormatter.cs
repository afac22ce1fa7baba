/*
 * Returns the current UTC time as Unix seconds in string form, converted through DateTimeHelper.
 */
using System;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Helpers
{
	public static class TimeFormatter
	{
		public static string GetTimestamp()
		{
			return FormatDateTime(DateTime.UtcNow);
		}

		private static string FormatDateTime(DateTime input)
		{
			return DateTimeHelper.ToUnixTimeSeconds(input).ToString();
		}
	}
}
