/*
 * Parses comma-separated lines into typed objects. ParseColumnRow turns a header line into an
 * ordered list of column descriptors looked up by name, and ParseDataRow then hands each value of
 * a data line to the descriptor at the same position. Both split lines with Parse, which
 * understands double-quoted fields, so the list from ParseColumnRow must be reused for every data
 * row of the same file to keep positions aligned.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
	[Zennetia.GeoBase.Internal.Unobfuscated]
	internal class CSVParser
	{
		public CSVParser ()
		{
		}
		
		protected const string c_defaultSplitToken = ",";

		/// <summary>
		/// Unknown header names are kept as null entries so that each later data value still lines
		/// up with its column index. A known name appearing twice, or a compulsory column that is
		/// absent, throws FormatException naming the line.
		/// </summary>
		public static List <CSVDataItem <T>> ParseColumnRow <T> (Dictionary <string, CSVDataItem<T>> itemDict, string str, int lineNumber)
		{
			var parts = Parse (str);
			var items = new List <CSVDataItem <T>> ();
			foreach (var part in parts)
			{
				CSVDataItem <T> item;
				if (itemDict.TryGetValue (part, out item))
				{
					if (items.Contains (item))
					{
						throw new FormatException ("Column " + item.ColName + " included more than once on line " + lineNumber);
					}
				
					items.Add (item);
				}
				else
				{
					items.Add (null);
				}
			}
			
			foreach (var item in itemDict.Values)
			{
				if (item.Compulsory && !items.Contains (item))
					throw new FormatException ("Column " + item.ColName + " missing from line " + lineNumber);
			}
			
			return items;
		}

		/// <summary>
		/// Values are consumed in step with the column list, and values under null entries are read
		/// and discarded. A row must have exactly as many values as the header had cells; a
		/// FormatException from a setter is rethrown with the column, line and value added.
		/// </summary>
		public static void ParseDataRow <T> (List <CSVDataItem <T>> items, string str, T obj, int lineNumber)
		{
			var itemEnum = items.GetEnumerator ();
			var parts = Parse (str);
			var partEnum = parts.GetEnumerator ();
			while (itemEnum.MoveNext ())
			{
				if (!partEnum.MoveNext ())
					throw new FormatException ("Not enough data values on line " + lineNumber);

				var item = itemEnum.Current;
				if (item != null)
				{
					var value = partEnum.Current;
					try
					{
						item.SetData (obj, value);
					}
					catch (FormatException e)
					{
						throw new FormatException (item.ColName + " was not in the correct format on line " + lineNumber + " (value = " + value + ")", e);
					}
				}
			}
			if (partEnum.MoveNext ())
			{
				throw new FormatException ("Too many data values on line " + lineNumber);
			}
		}
		
		public static List <string> Parse (string str)
		{
			return Parse (str, c_defaultSplitToken);
		}

		[Zennetia.GeoBase.Internal.Unobfuscated]
		public static List <string> Parse (string str, string splitToken)
		{
			var parts = new List <string> ();
			string remainingStr = str;
			// Each pass removes one field from the front of remainingStr. A field counts as quoted
			// only when its very first character is a quote, so a leading space makes it unquoted.
			while (remainingStr.Length > 0)
			{
				bool quoted = remainingStr.StartsWith ("\"");
				string part = "";
				
				// Look for the end of the part in the string
				var max = remainingStr.Length;
				// The loop runs up to t == max so that reaching the end of the text is handled
				// inside it: an unquoted field takes the rest, and a quoted one is unterminated.
				// Quoted fields start scanning at 1 to skip the opening quote.
				for (int t = (quoted ? 1 : 0); t <= max; t++)
				{
					if (t == max)
					{
						if (quoted)
						{
							throw new FormatException ("Unterminated quoted string in: " + str);
						}
						part = remainingStr;
						remainingStr = "";
						break;
					}
					
					// If this is quoted, exclude the starting quote from the possible end tokens
					if (!quoted && remainingStr.Substring (t, 1) == splitToken)
					{
						// unquoted end
						part = remainingStr.Substring (0, t);
						remainingStr = remainingStr.Substring (t + 1);
						break;
					}
					else if (quoted && t < max - 1 && remainingStr.Substring (t, 2) == "\"\"")
					{
						// escaped quote inside a quoted field, step over both characters
						t++;
					}
					else if (quoted && t < max - 1 && remainingStr.Substring (t, 2) == ("\"" + splitToken))
					{
						// quoted end
						part = remainingStr.Substring (1, t - 1);
						// t + 2 skips the closing quote and the separator. Example: "a""b",c
						// (starting with a quote) steps over the doubled quote, ends at index 5,
						// yields a""b (a"b after the replace below) and leaves c.
						remainingStr = remainingStr.Substring (t + 2);
						break;
					}
					else if (quoted && t == max - 1 && remainingStr.Substring (t, 1) == ("\""))
					{
						// quoted end
						part = remainingStr.Substring (1, t - 1);
						remainingStr = "";
						break;
					}
				}
				
				if (quoted)
				{
					// Fix up "" to " for quoted strings
					part = part.Replace ("\"\"", "\"");
				}
				
				parts.Add (part);
			}
			
			// Handle the case of an empty last item
			if (str.EndsWith (splitToken))
			{
				// Splitting stops when the text runs out, so a trailing separator would otherwise
				// lose its empty final field: "a,b," gives a, b and "". Empty input gives an empty
				// list.
				parts.Add ("");
			}
			
			return parts;
		}
	}
}
