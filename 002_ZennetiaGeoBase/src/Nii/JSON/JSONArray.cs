using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zennetia.GeoBase.Nii.JSON
{
	/// <summary>
	/// An ordered sequence of values, after org.json's JSONArray.
	/// </summary>
	internal class JSONArray : JSONObj, IEnumerable
	{
		private readonly List<object> list = new List<object>();

		public JSONArray()
		{
		}

		/// <summary>
		/// Reads an array from the tokener: '[' or '(', values separated by ',' or ';', then ']' or
		/// ')'. An empty place between separators is JSONObject.NULL.
		/// </summary>
		public JSONArray(JSONTokener x)
		{
			char c = x.nextClean();
			char closer;
			if (c == '[')
				closer = ']';
			else if (c == '(')
				closer = ')';
			else
				throw x.syntaxError("A JSONArray text must start with '['");
			if (x.nextClean() == closer)
				return;
			x.back();
			for (;;)
			{
				if (x.nextClean() == ',')
				{
					x.back();
					list.Add(JSONObject.NULL);
				}
				else
				{
					x.back();
					list.Add(x.nextObject());
				}
				c = x.nextClean();
				switch (c)
				{
					case ';':
					case ',':
						if (x.nextClean() == closer)
							return;
						x.back();
						break;
					case ']':
					case ')':
						if (closer != c)
							throw x.syntaxError("Expected a '" + closer + "'");
						return;
					default:
						throw x.syntaxError("Expected a ',' or ']'");
				}
			}
		}

		public object this[int index]
		{
			get { return list[index]; }
		}

		public int Count
		{
			get { return list.Count; }
		}

		public override IEnumerable Values
		{
			get { return list; }
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Appends a value; null is kept as JSONObject.NULL. Returns this array.
		/// </summary>
		public JSONArray put(object value)
		{
			list.Add(value ?? JSONObject.NULL);
			return this;
		}

		/// <summary>
		/// The value at index, which must be a JSONObject.
		/// </summary>
		public JSONObject getJSONObject(int index)
		{
			var value = list[index] as JSONObject;
			if (value == null)
				throw new InvalidCastException("JSONArray[" + index + "] is not a JSONObject.");
			return value;
		}

		public override string ToString(JsonHashStyle hashstyle)
		{
			var writer = new StringWriter(CultureInfo.InvariantCulture);
			WriteAsString(writer, hashstyle);
			return writer.ToString();
		}

		public override void WriteAsString(TextWriter writer, JsonHashStyle hashstyle)
		{
			writer.Write('[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
					writer.Write(',');
				JSONObject.WriteValue(writer, list[i], hashstyle);
			}
			writer.Write(']');
		}
	}
}
