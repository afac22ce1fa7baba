/*
 * Holds a text as an ordered list of fixed strings and string-producing functions, and runs the
 * functions only when the text is enumerated or printed. The + operators copy the pieces into a
 * new object, and enumeration cleans every piece before ToString joins them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Navigation
{
	[Unobfuscated]
	public class LazyString : IEnumerable<string>
	{
		static public LazyString Empty
		{
			// Each get returns a new instance, which the + operators then fill without touching
			// any shared object.
			get { return new LazyString(); }
		}

		List<object> _strings = new List<object>();

		public LazyString()
		{
		}

		public LazyString(string str)
		{
			_strings.Add(str);
		}

		public LazyString(Function<string> lazystr)
		{
			_strings.Add(lazystr);
		}

		static public LazyString operator +(LazyString str1, LazyString str2)
		{
			var ls = Empty;
			ls._strings.AddRange(str1._strings);
			ls._strings.AddRange(str2._strings);
			return ls;
		}

		static public LazyString operator +(LazyString str1, string str2)
		{
			var ls = Empty;
			ls._strings.AddRange(str1._strings);
			ls._strings.Add(str2);
			return ls;
		}

		static public LazyString operator +(LazyString str1, Function<string> str2)
		{
			var ls = Empty;
			ls._strings.AddRange(str1._strings);
			ls._strings.Add(str2);
			return ls;
		}

		public IEnumerator<string> GetEnumerator()
		{
			foreach (var s in _strings)
			{
				string str = string.Empty;
				if (s is string)
					str = s as String;
				else if (s is Function<string>)
					str = (s as Function<string>)();
				// Functions run again on every enumeration, so results can differ between calls,
				// and a null string piece yields an empty string.
				yield return CleanupString(str);
			}
		}

		[Unobfuscated]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Concat(ArrayUtils.ToArray(this));
		}

		static string CleanupString(string str)
		{
			str = str.Replace("\n", " ");
			str = str.Replace("\r", " ");
			str = str.Replace("\t", " ");
			str = str.Replace("&nbsp;", " ");
			// This runs last so the newline it inserts for a literal backslash-n is not turned
			// back into a space; for example a, tab, b, backslash-n, c becomes a, space, b,
			// newline, c.
			str = str.Replace("\\n", "\n");
			return str;
		}
	}
}
