/*
 * Maps string keys to JSON values, and each value stored through Add or the indexer is checked
 * against the allowed types. An internal constructor converts a parsed Nii.JSON object, wrapping
 * nested objects and arrays recursively together with JSONArray, and Get<T> reads values back
 * converted to a requested type.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Serialization
{
	public class JSONObject : IDictionary<string, object>
	{
		#region Fields (1)

		internal object Object;

		#endregion Fields

		#region Validation

		/// <summary>
		/// Accepts null, the two wrapper types, strings, CLR primitives such as int, double, bool
		/// or char, IJSONSerializable, and the parser's NULL value; decimal and DateTime are not
		/// primitives, so they fail.
		/// </summary>
		internal static bool IsJSONType(object o)
		{
			var isJsonType = o == null
				|| o is JSONObject
				|| o is JSONArray
				|| o is string
				|| o.GetType().IsPrimitive
				|| o is IJSONSerializable;
				
			isJsonType = isJsonType || Zennetia.GeoBase.Nii.JSON.JSONObject.NULL.Equals(o);
			
			return isJsonType;
		}

		internal static void ValidateType(object o)
		{
			if(!IsJSONType(o)) throw new ArgumentException("JSON objects may only contain null objects, JSONObject objects, JSONArray objects, strings, and primitives");
		}

		#endregion Validation

		#region Constructors (3)

	    private IDictionary<string, object> backing = new Dictionary<string, object>();
        
		public JSONObject()
		{
		}

		public JSONObject(IDictionary<string, object> copy)
		{
			foreach(var kvp in copy)
			{
				Add(kvp); 
			}
		}
		
		/// <summary>
		/// Nested Nii objects and arrays become new wrappers and other values are stored as they
		/// are; Add still validates, so a parsed value of a non-JSON type throws.
		/// </summary>
		internal JSONObject(GeoBase.Nii.JSON.JSONObject jsonObject)
		{
			foreach(var key in jsonObject.Keys)
			{
			    var value = jsonObject[key];

				var item = value;

				if(value is Nii.JSON.JSONObject)
				{
					item = new JSONObject(value as Nii.JSON.JSONObject);
				}

				if(value is Nii.JSON.JSONArray)
				{
					item = new JSONArray(value as Nii.JSON.JSONArray);
				}
				
				Add(key, item);
			}
		}
		
		/// <summary>
		/// Hands out the live backing dictionary, so writes made through it skip ValidateType.
		/// </summary>
		internal IDictionary<string, object> GetDictionary()
		{
		    return backing;
		}
		
		#endregion Constructors

		#region IDictionary<string, object> (2)

		public void Add(string key, object value)
		{
			ValidateType(value);
            backing.Add(key, value);
		}

		public bool ContainsKey(string key)
		{
			return backing.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			get
			{
				return backing.Keys; 
			}
		}

		public bool Remove(string key)
		{
			return backing.Remove(key);
		}

		public bool TryGetValue(string key, out object value)
		{
			return backing.TryGetValue(key, out value);
		}
		
		/// <summary>
		/// On a hit, IJSONSerializable targets are built by JSONFormatter from the stored value,
		/// which must be a JSONObject. IConvertible values go through Convert.ChangeType with the
		/// invariant culture, so a stored double 3.0 read as int gives 3 and "1.5" read as double
		/// gives 1.5 under any culture. Anything else is cast directly, and a missing key returns
		/// defaultValue.
		/// </summary>
		public T Get<T>(string key, T defaultValue)
		{
			object value;
			if(TryGetValue(key, out value))
			{
			    if(typeof(IJSONSerializable).IsAssignableFrom(typeof(T)))
			    {
			        return JSONFormatter.CreateInstance<T>((JSONObject)value);
			    }
			    
				if(value is IConvertible) 
				    return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
				else            
					return (T)value;
			}
			return defaultValue;
		}
		
		public object Get(string key, object defaultValue)
		{
			object value;
			if(TryGetValue(key, out value))
			{
				return value;
			}
			return defaultValue;
		}
		
		public ICollection<object> Values
		{
			get
			{
				return backing.Values; 
			}
		}

		public object this[string key]
		{
			get
			{
				return backing[key];
			}
			set
			{
				ValidateType(value);
				backing[key] = value;
			}
		}

		#endregion IDictionary<string, object>

		#region ICollection<KeyValuePair<string, object>> & IEnumerable<KeyValuePair<string, object>> (6)

		public void Add(KeyValuePair<string, object> item)
		{
			ValidateType(item.Value);
            backing.Add(item);
		}

		public void Clear()
		{
            backing.Clear();
		}

		/// <summary>
		/// Compares only the key, so this returns true whenever the key exists, whatever value the
		/// pair holds.
		/// </summary>
		public bool Contains(KeyValuePair<string, object> item)
		{
			return backing.ContainsKey(item.Key);
		}

		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
            backing.CopyTo(array, arrayIndex); 
		}

		public int Count
		{
			get
			{
				return backing.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Goes through the dictionary's ICollection interface, which removes the entry only when
		/// both key and value match.
		/// </summary>
		public bool Remove(KeyValuePair<string, object> item)
		{
			return backing.Remove(item);
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return backing.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return backing.GetEnumerator();
		}

		#endregion ICollection<KeyValuePair<string, object>> & IEnumerable<KeyValuePair<string, object>>
	}
}
