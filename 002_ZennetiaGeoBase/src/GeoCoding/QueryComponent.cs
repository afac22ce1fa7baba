/*
 * Holds one typed part of an address query with an integer rank, so components sort by Order
 * alone. The constants give the ranks for units, street numbers placed before or after the name,
 * cross streets, street names and where regions begin.
 */
using System;

namespace Zennetia.GeoBase.Geocoding
{
	internal class QueryComponent : IComparable, IComparable<QueryComponent>
	{
		public const int UnitsOrder = 0;
		public const int StreetNumberFirstOrder = 1;
		public const int CrossStreetOrder = 2;
		public const int StreetNameOrder = 3;
		public const int StreetNumberLastOrder = 4;
		public const int RegionsStartOrder = 5;

		public QueryComponentType Type { get; set; }
		public string Value { get; set; }
		public int Order { get; set; }
		public AddressQueryGraph.SubstituteType SubstituteType { get; set; }
		public Object ExtraData { get; set; }

		public QueryComponent(QueryComponentType type, string value, int order, AddressQueryGraph.SubstituteType substituteType, Object extraData = null)
		{
			Type = type;
			Value = value;
			Order = order;
			SubstituteType = substituteType;
			ExtraData = extraData;
		}

		public QueryComponent Clone()
		{
			// This is a shallow copy, so the clone's ExtraData refers to the same object.
			return (QueryComponent)MemberwiseClone();
		}

		public int CompareTo(object obj)
		{
			// A non-QueryComponent argument becomes null and so compares as greater.
			var obj2 = (obj as QueryComponent);
			return CompareTo(obj2);
		}

		public int CompareTo(QueryComponent other)
		{
			if (other != null)
			{
				return Order.CompareTo(other.Order);
			}
			// A null other sorts first.
			return 1;
		}
	}
}
