using System;
using System.IO;
using System.Collections;
using System.Text;


namespace Zennetia.GeoBase.Nii.JSON
{
    /// <summary>
    /// Represents the root class for all objects that can be converted to and from JSON, allowing for a recursive
    /// encoding/decoding flow.
    /// </summary>
    internal abstract class JSONObj
    {
        #region Constructors

        protected JSONObj()
        {
        }

        #endregion Constructors

        #region Methods (6)

        // Public Methods (5) 

        /// <summary>
        /// Converts a JSON formatted string to a graph of JSONObj and JSONArray objects
        /// </summary>
        /// <param name="json">A string containing valid JSON</param>
        public static JSONObj Parse(string json)
        {
            var x = new JSONTokener(json);
            // The cast throws InvalidCastException when the top-level value returned by the
            // tokener is not a JSONObj.
            return (JSONObj) x.nextObject();
        }

		/// <summary>
		/// Generates a compact string representing this object, including all of its children.  
		/// </summary>
		/// <returns>The compacted string</returns>
		public override string ToString()
		{
		    return ToString(DefaultHashStyle);
		}
        
		/// <summary>
		/// Write a formatted SQL expression of the object
		/// </summary>
		public void ToSql(StringBuilder sb)
		{
		    // The whole tree becomes one single-quoted SQL literal, and inner strings and keys are
		    // enquoted by EnquoteForSQL.
		    sb.Append('\'');
		    AppendSql(sb, this);
		    sb.Append('\'');
		}

		/// <summary>
		/// Generates a compact string representing this object, including all of its children.  
		/// </summary>
		/// <returns>The compacted string</returns>
		public abstract string ToString(JsonHashStyle hashstyle);

		/// <summary>
		/// Writes a compact string representing this object, including all of its children.  
		/// </summary>
		public abstract void WriteAsString(TextWriter writer, JsonHashStyle hashstyle);

		// Private Methods (1) 

		private void AppendSql(StringBuilder sb, object obj)
		{
			if (obj is JSONArray)
			{
				var jsonarray = (JSONArray) obj;
				sb.Append('[');
				for (var i = 0; i < jsonarray.Count; i++)
				{
					if (i > 0) sb.Append(',');
					obj = jsonarray[i];
					AppendSql(sb, obj);
				}
				sb.Append(']');
			}
            
			else if (obj is JSONObject)
			{
				sb.Append('{');
				// The first entry is preceded by a space and later ones by commas. Keys a and b
				// with values 1 and 2 give "{ A=>1,B=>2}", where A and B are the enquoted keys.
				char sep = ' ';
				var jsonobject = (JSONObject) obj;
				foreach (string key in jsonobject)
				{
					obj = jsonobject[key];
					// Null members are left out entirely, so an object whose values are all null
					// renders as "{}".
					if (obj != null)
					{
						sb.Append(sep);
						sep = ',';
						sb.Append(JSONUtils.EnquoteForSQL(key));
						sb.Append("=>");
						AppendSql(sb, obj);
					}
				}
				sb.Append('}');
			}

			else if (obj is string)
			{
				sb.Append(JSONUtils.EnquoteForSQL((string) obj));
			}

			else if (obj is Single || obj is Double)
			{
				sb.Append(JSONObject.numberToString(obj));
			}
            
			else if (obj is System.Boolean)
			{
				// Boolean.ToString gives "True" or "False", so this lowercases it to "true" or
				// "false".
				sb.Append(obj.ToString().ToLower());
			}

			else if (obj is DateTime)
			{
				// '#' is not a DateTime format specifier, so it is copied literally around the
				// digits.
				sb.Append(JSONUtils.EnquoteForSQL(((DateTime) obj).ToString("#yyyyMMddHHmmss#"), false));
			}

			else if (obj is Time)
			{
				sb.Append(JSONUtils.EnquoteForSQL(((Time) obj).ToString("#HHmmss#"), false));
			}

			else if (obj is Date)
			{
				sb.Append(JSONUtils.EnquoteForSQL(((Date) obj).ToString("#yyyyMMdd#"), false));
			}

			else
			{
				sb.Append(obj.ToString());
			}
		}

        #endregion Methods
        #region Properties (1)
        // Public Properties (1) 

        public abstract IEnumerable Values { get; }

        #endregion Properties

        #region Fields (1) 

        /// <summary>
        /// The default rendering style of JSON objects by ToString().  Uses the Javascript style by default.  Replace this
        /// member with another style to get easier to read JSON or more compact output.
        /// </summary>
        public static JsonHashStyle DefaultHashStyle = JsonHashStyle.Javascript;

        #endregion Fields 
    }
}
