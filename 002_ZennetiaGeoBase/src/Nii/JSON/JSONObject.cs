using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zennetia.GeoBase.Nii.JSON
{
	/// <summary>
	/// An unordered collection of name/value pairs, after org.json's JSONObject. Keys keep the order
	/// they were first put in. Values are JSONObject, JSONArray, string, bool, numbers or NULL;
	/// putting null removes the key. Enumerating the object gives its keys.
	/// </summary>
	internal class JSONObject : JSONObj, IEnumerable
	{
		/// <summary>
		/// JSON's null. It equals null and itself, and writes as "null".
		/// </summary>
		private sealed class Null
		{
			public override bool Equals(object o)
			{
				return o == null || o == this;
			}

			public override int GetHashCode()
			{
				return 0;
			}

			public override string ToString()
			{
				return "null";
			}
		}

		public static readonly object NULL = new Null();

		private readonly Dictionary<string, object> map = new Dictionary<string, object>();
		private readonly List<string> keys = new List<string>();

		public JSONObject()
		{
		}

		/// <summary>
		/// Parses JSON text that holds one object.
		/// </summary>
		public JSONObject(string source)
			: this(new JSONTokener(source))
		{
		}

		/// <summary>
		/// Copies the pairs of the dictionary, in its order.
		/// </summary>
		public JSONObject(IDictionary<string, object> copy)
		{
			foreach (var pair in copy)
				put(pair.Key, pair.Value);
		}

		/// <summary>
		/// Reads an object from the tokener: '{', then pairs separated by ',' or ';', keys ended by
		/// ':', '=' or '=&gt;', then '}'. A key given twice keeps its last value.
		/// </summary>
		public JSONObject(JSONTokener x)
		{
			if (x.nextClean() != '{')
				throw x.syntaxError("A JSONObject text must begin with '{'");
			for (;;)
			{
				char c = x.nextClean();
				switch (c)
				{
					case '\0':
						throw x.syntaxError("A JSONObject text must end with '}'");
					case '}':
						return;
					default:
						x.back();
						break;
				}
				string key = x.nextObject().ToString();

				c = x.nextClean();
				if (c == '=')
				{
					if (x.next() != '>')
						x.back();
				}
				else if (c != ':')
				{
					throw x.syntaxError("Expected a ':' after a key");
				}
				put(key, x.nextObject());

				switch (x.nextClean())
				{
					case ';':
					case ',':
						if (x.nextClean() == '}')
							return;
						x.back();
						break;
					case '}':
						return;
					default:
						throw x.syntaxError("Expected a ',' or '}'");
				}
			}
		}

		public object this[string key]
		{
			get
			{
				object value;
				return key != null && map.TryGetValue(key, out value) ? value : null;
			}
			set { put(key, value); }
		}

		public ICollection<string> Keys
		{
			get { return keys.AsReadOnly(); }
		}

		public int Count
		{
			get { return keys.Count; }
		}

		public override IEnumerable Values
		{
			get
			{
				foreach (var key in keys)
					yield return map[key];
			}
		}

		public IEnumerator GetEnumerator()
		{
			return keys.GetEnumerator();
		}

		public bool has(string key)
		{
			return map.ContainsKey(key);
		}

		/// <summary>
		/// Sets the key's value; null removes the key. Returns this object, so puts can be chained.
		/// </summary>
		public JSONObject put(string key, object value)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			if (value == null)
			{
				if (map.Remove(key))
					keys.Remove(key);
				return this;
			}
			if (!map.ContainsKey(key))
				keys.Add(key);
			map[key] = value;
			return this;
		}

		/// <summary>
		/// The key's value as T: a value that converts (numbers, strings, bools) is converted with
		/// the invariant culture, anything else is cast. A missing key throws.
		/// </summary>
		public T get<T>(string key)
		{
			object value;
			if (!map.TryGetValue(key, out value))
				throw new KeyNotFoundException("JSONObject[" + JSONUtils.Enquote(key, false) + "] not found.");
			if (value is T)
				return (T)value;
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
				return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			return (T)value;
		}

		/// <summary>
		/// The pairs in key order, as a new dictionary.
		/// </summary>
		public IDictionary<string, object> getDictionary()
		{
			var copy = new Dictionary<string, object>();
			foreach (var key in keys)
				copy[key] = map[key];
			return copy;
		}

		/// <summary>
		/// A number as JSON writes it: invariant culture, shortest text that reads back the same.
		/// Infinite and NaN values have no JSON form and throw.
		/// </summary>
		public static string numberToString(object number)
		{
			if (number is double || number is float)
			{
				double d = Convert.ToDouble(number, CultureInfo.InvariantCulture);
				if (double.IsNaN(d) || double.IsInfinity(d))
					throw new ArgumentException("JSON does not allow non-finite numbers.");
				return number is float
					? ((float)number).ToString("R", CultureInfo.InvariantCulture)
					: d.ToString("R", CultureInfo.InvariantCulture);
			}
			return Convert.ToString(number, CultureInfo.InvariantCulture);
		}

		public override string ToString(JsonHashStyle hashstyle)
		{
			var writer = new StringWriter(CultureInfo.InvariantCulture);
			WriteAsString(writer, hashstyle);
			return writer.ToString();
		}

		public override void WriteAsString(TextWriter writer, JsonHashStyle hashstyle)
		{
			string separator = hashstyle == JsonHashStyle.Ruby ? "=>" : ":";
			writer.Write('{');
			bool first = true;
			foreach (var key in keys)
			{
				if (!first)
					writer.Write(',');
				first = false;
				writer.Write(JSONUtils.Enquote(key, hashstyle == JsonHashStyle.StrictJavascript));
				writer.Write(separator);
				WriteValue(writer, map[key], hashstyle);
			}
			writer.Write('}');
		}

		/// <summary>
		/// Writes one value of an object or array in the given style.
		/// </summary>
		internal static void WriteValue(TextWriter writer, object value, JsonHashStyle hashstyle)
		{
			if (value == null || NULL.Equals(value))
				writer.Write("null");
			else if (value is JSONObj)
				((JSONObj)value).WriteAsString(writer, hashstyle);
			else if (value is string)
				writer.Write(JSONUtils.Enquote((string)value, hashstyle == JsonHashStyle.StrictJavascript));
			else if (value is bool)
				writer.Write((bool)value ? "true" : "false");
			else if (value is double || value is float)
				writer.Write(numberToString(value));
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
			         || value is long || value is ulong || value is decimal)
				writer.Write(Convert.ToString(value, CultureInfo.InvariantCulture));
			else
				writer.Write(JSONUtils.Enquote(Convert.ToString(value, CultureInfo.InvariantCulture), hashstyle == JsonHashStyle.StrictJavascript));
		}
	}
}
