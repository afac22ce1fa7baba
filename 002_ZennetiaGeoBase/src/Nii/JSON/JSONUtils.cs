using System.Text;

namespace Zennetia.GeoBase.Nii.JSON
{
	/// <summary>
	/// Quoting of strings for JSON text and for JSON held in an SQL string literal.
	/// </summary>
	internal static class JSONUtils
	{
		/// <summary>
		/// A JSON string literal: double quotes, with quote, backslash and control characters
		/// escaped and "&lt;/" written as "&lt;\/" so the text can sit in a script tag. With
		/// asciiOnly every character above 0x7E is written as a \u escape.
		/// </summary>
		public static string Enquote(string s, bool asciiOnly)
		{
			if (string.IsNullOrEmpty(s))
				return "\"\"";

			var sb = new StringBuilder(s.Length + 4);
			sb.Append('"');
			char previous = '\0';
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\':
					case '"':
						sb.Append('\\').Append(c);
						break;
					case '/':
						if (previous == '<')
							sb.Append('\\');
						sb.Append(c);
						break;
					case '\b':
						sb.Append("\\b");
						break;
					case '\t':
						sb.Append("\\t");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\f':
						sb.Append("\\f");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					default:
						if (c < ' ' || (asciiOnly && c > '~'))
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
				previous = c;
			}
			sb.Append('"');
			return sb.ToString();
		}

		public static string EnquoteForSQL(string s)
		{
			return EnquoteForSQL(s, true);
		}

		/// <summary>
		/// For text inside a single-quoted SQL literal: single quotes are doubled. With quote the
		/// text is first made a JSON string literal; without it the text is kept as it is.
		/// </summary>
		public static string EnquoteForSQL(string s, bool quote)
		{
			var text = quote ? Enquote(s, false) : (s ?? string.Empty);
			return text.Replace("'", "''");
		}
	}
}
