/*
 * Helpers that treat byte arrays as UTF-8 text or copy slices of them.
 */
using System;
using System.Text;

using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.IO
{
	[Unobfuscated]
	static class ByteString
	{
		/// <summary>
		/// Decodes, trims whitespace and re-encodes, so invalid UTF-8 bytes come back as
		/// replacement-character bytes.
		/// </summary>
		[Unobfuscated]
		public static byte[] Trim(byte[] toTrim)
		{
			return Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(toTrim, 0, toTrim.Length).Trim());
		}

		[Unobfuscated]
		public static bool StartsWith(byte[] str, byte[] startswith)
		{
			return Encoding.UTF8.GetString(str, 0, str.Length).StartsWith(Encoding.UTF8.GetString(startswith, 0, startswith.Length));
		}

		[Unobfuscated]
		public static byte[] Substring(byte[] str, int index)
		{
			// Copies from index to the end; an index equal to the length gives an empty array.
			var result = new byte[str.Length - index];
			Array.Copy(str, index, result, 0, str.Length - index);
			return result;
		}

		[Unobfuscated]
		public static byte[] Substring(byte[] str, int offset, int length)
		{
			var result = new byte[length];
			Array.Copy(str, offset, result, 0, length);
			return result;
		}
	}
}
