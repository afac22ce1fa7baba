using System.Globalization;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// String helpers used as extension methods.
	/// </summary>
	internal static class StringExtensions
	{
		/// <summary>string.Format with the invariant culture.</summary>
		public static string FormatInvariant(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>The bytes from start, length of them (a part of a UTF-8 encoded name).</summary>
		public static byte[] Substring(this byte[] bytes, int start, int length)
		{
			var part = new byte[length];
			System.Array.Copy(bytes, start, part, 0, length);
			return part;
		}
	}
}
