using System;
using System.Globalization;
using System.Text;

namespace Zennetia.GeoBase.Nii.JSON
{
	/// <summary>
	/// Reads JSON text one value at a time, as org.json's JSONTokener does. Like org.json it is
	/// lenient: keys and strings may be single-quoted or bare words, and /* */, // and # comments
	/// are skipped. Malformed text throws FormatException naming the character position.
	/// </summary>
	internal class JSONTokener
	{
		private readonly string source;
		private int index;

		public JSONTokener(string s)
		{
			source = s ?? string.Empty;
		}

		/// <summary>
		/// True while characters remain.
		/// </summary>
		public bool more()
		{
			return index < source.Length;
		}

		/// <summary>
		/// The next character, or '\0' at the end.
		/// </summary>
		public char next()
		{
			return more() ? source[index++] : '\0';
		}

		/// <summary>
		/// Steps back one character, so the last one read is read again.
		/// </summary>
		public void back()
		{
			if (index > 0)
				index--;
		}

		/// <summary>
		/// The next character that is not white space or inside a comment, or '\0' at the end.
		/// </summary>
		public char nextClean()
		{
			for (;;)
			{
				char c = next();
				if (c == '/')
				{
					char n = next();
					if (n == '/')
					{
						do
						{
							c = next();
						} while (c != '\n' && c != '\r' && c != '\0');
					}
					else if (n == '*')
					{
						for (;;)
						{
							c = next();
							if (c == '\0')
								throw syntaxError("Unclosed comment");
							if (c == '*' && next() == '/')
								break;
							if (c == '*')
								back();
						}
					}
					else
					{
						back();
						return '/';
					}
				}
				else if (c == '#')
				{
					do
					{
						c = next();
					} while (c != '\n' && c != '\r' && c != '\0');
				}
				else if (c == '\0' || c > ' ')
				{
					return c;
				}
			}
		}

		/// <summary>
		/// Reads up to the closing quote; the opening one has been read. Backslash escapes are
		/// decoded.
		/// </summary>
		public string nextString(char quote)
		{
			var sb = new StringBuilder();
			for (;;)
			{
				char c = next();
				switch (c)
				{
					case '\0':
					case '\n':
					case '\r':
						throw syntaxError("Unterminated string");
					case '\\':
						c = next();
						switch (c)
						{
							case 'b':
								sb.Append('\b');
								break;
							case 't':
								sb.Append('\t');
								break;
							case 'n':
								sb.Append('\n');
								break;
							case 'f':
								sb.Append('\f');
								break;
							case 'r':
								sb.Append('\r');
								break;
							case 'u':
								if (index + 4 > source.Length)
									throw syntaxError("Bad \\u escape");
								int code;
								if (!int.TryParse(source.Substring(index, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
									throw syntaxError("Bad \\u escape");
								sb.Append((char)code);
								index += 4;
								break;
							default:
								sb.Append(c);
								break;
						}
						break;
					default:
						if (c == quote)
							return sb.ToString();
						sb.Append(c);
						break;
				}
			}
		}

		/// <summary>
		/// The next value: a JSONObject, JSONArray, string, bool, number or JSONObject.NULL.
		/// </summary>
		public object nextObject()
		{
			char c = nextClean();
			switch (c)
			{
				case '"':
				case '\'':
					return nextString(c);
				case '{':
					back();
					return new JSONObject(this);
				case '[':
					back();
					return new JSONArray(this);
			}

			// A bare word runs to the next delimiter: true, false, null or a number; anything else
			// is taken as an unquoted string.
			var sb = new StringBuilder();
			while (c >= ' ' && ",:]}/\\\"[{;=#".IndexOf(c) < 0)
			{
				sb.Append(c);
				c = next();
			}
			back();
			string word = sb.ToString().Trim();
			if (word.Length == 0)
				throw syntaxError("Missing value");
			return stringToValue(word);
		}

		private static object stringToValue(string word)
		{
			if (word.Equals("true", StringComparison.OrdinalIgnoreCase))
				return true;
			if (word.Equals("false", StringComparison.OrdinalIgnoreCase))
				return false;
			if (word.Equals("null", StringComparison.OrdinalIgnoreCase))
				return JSONObject.NULL;

			char first = word[0];
			if ((first >= '0' && first <= '9') || first == '-' || first == '+' || first == '.')
			{
				if (word.IndexOfAny(new[] {'.', 'e', 'E'}) < 0)
				{
					int i;
					if (int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
						return i;
					long l;
					if (long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
						return l;
				}
				double d;
				if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
			}
			return word;
		}

		public FormatException syntaxError(string message)
		{
			return new FormatException(message + " at character " + index + " of " + source);
		}

		public override string ToString()
		{
			return " at character " + index + " of " + source;
		}
	}
}
