using System;
using System.Reflection;
using Zennetia.GeoBase.Collections;

namespace Zennetia.GeoBase.GeoStream
{
	/// <summary>
	/// The custom attributes of members, kept for the members asked about most recently, since
	/// the JSON formatter asks for the same ones over and over.
	/// </summary>
	internal class CustomAttributeCache
	{
		readonly LRUCache<Tuple<MemberInfo, Type, bool>, object[]> _cache;

		public CustomAttributeCache(int capacity)
		{
			_cache = new LRUCache<Tuple<MemberInfo, Type, bool>, object[]>(capacity);
		}

		public object[] GetCustomAttributes(MemberInfo member, Type attributeType, bool inherit)
		{
			var key = Tuple.Create(member, attributeType, inherit);
			object[] attributes;
			lock (_cache)
			{
				if (_cache.TryGetValue(key, out attributes))
					return attributes;
			}
			attributes = member.GetCustomAttributes(attributeType, inherit);
			lock (_cache)
			{
				_cache[key] = attributes;
			}
			return attributes;
		}
	}
}
