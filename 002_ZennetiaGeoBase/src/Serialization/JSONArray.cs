/*
 * Holds an ordered list of JSON values, and JSONObject.ValidateType rejects any Add, Insert or
 * indexer write whose value is not a JSON type. An internal constructor turns a parsed Nii.JSON
 * array into this form, rebuilding nested objects and arrays as Serialization wrappers all the way
 * down.
 */
using System.Collections;
using System.Collections.Generic;
using Zennetia.GeoBase.Nii.JSON;

namespace Zennetia.GeoBase.Serialization
{
	public class JSONArray : IEnumerable<object>, IList<object>
	{
		#region Fields (1)

		internal object Object;
	    private IList<object> backing = new List<object>();
		#endregion Fields

		#region Constructors (3)

		public JSONArray()
		{
		}

		/// <summary>
		/// Each element goes through Add, so one non-JSON element throws ArgumentException and
		/// stops the copy partway.
		/// </summary>
		public JSONArray(IEnumerable<object> copy)
		{
			foreach(var kvp in copy)
			{
				Add(kvp); 
			}
		}
		
		internal JSONArray(GeoBase.Nii.JSON.JSONArray jsonArray)
		{
			foreach(var value in jsonArray.Values)
			{
				var item = value;

				// Nested parsed objects and arrays are wrapped recursively; any other value, such
				// as a string or number, is stored as it is.
				if(value is Nii.JSON.JSONObject)
				{
					item = new JSONObject(value as Nii.JSON.JSONObject);
				}

				if(value is Nii.JSON.JSONArray)
				{
					item = new JSONArray(value as Nii.JSON.JSONArray);
				}
				
				Add(item);
			}
		}

		#endregion Constructors


		#region IList<object> (3)

		public int IndexOf(object item)
		{
			return backing.IndexOf(item);
		}

		public void Insert(int index, object item)
		{
			JSONObject.ValidateType(item);
			backing.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			backing.RemoveAt(index);
		}

		public object this[int index]
		{
			get
			{
				return backing[index];
			}
			set
			{
				JSONObject.ValidateType(value);
				backing[index] = value;
			}
		}

		#endregion IList<object>

		#region ICollection<object> & IEnumerable<object> (6)

		public void Add(object item)
		{
			JSONObject.ValidateType(item);
            backing.Add(item);
		}

		public void Clear()
		{
            backing.Clear();
		}

		public bool Contains(object item)
		{
			return backing.Contains(item);
		}

		public void CopyTo(object[] array, int arrayIndex)
		{
            backing.CopyTo(array, arrayIndex); 
		}
		
		/// <summary>
		/// Each element is cast straight to T, so a boxed int read as long throws
		/// InvalidCastException; an empty array gives an empty T[].
		/// </summary>
		public T[] Values<T>()
		{
			var values = new T[Count];
			for(var i = 0; i < Count; i++)
			{
				values[i] = (T)backing[i];
			}
			return values;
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
		
		public bool Remove(object item)
		{
			return backing.Remove(item);
		}

		public IEnumerator<object> GetEnumerator()
		{
			return backing.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return backing.GetEnumerator();
		}

		#endregion ICollection<object> & IEnumerable<object>
	}
}
