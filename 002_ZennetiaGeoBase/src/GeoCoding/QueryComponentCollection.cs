/*
 * Builds an ordered list of address query components from structured autocomplete arguments: unit,
 * street number, cross street, street name, regions and postcode. Each component carries an order
 * value and a substitute type. The structured constructor sets the named properties and fills the
 * list. The copy constructor clones the same pieces. ApplyProfile may change the street number's
 * order and then sorts the list. GetIndexOffsetForComponent reads list positions, so its result
 * follows the sorted sequence only after ApplyProfile has run.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Normalization;
using System.Collections;

namespace Zennetia.GeoBase.Geocoding
{
	class QueryComponentCollection : IEnumerable<QueryComponent>
	{
		readonly List<QueryComponent> _components = new List<QueryComponent>();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<QueryComponent> GetEnumerator()
		{
			return _components.GetEnumerator();
		}

		public int Count { get { return _components.Count; } }

		public QueryComponent this[int index] { get { return _components[index]; } }

		public QueryComponent[] Regions { get { return ArrayUtils.FindAll<QueryComponent>(_components, component => component.Type == QueryComponentType.Region); } }

		public int RegionCount { get { return ArrayUtils.Count<QueryComponent>(_components, component => component.Type == QueryComponentType.Region); } }

		public QueryComponent Unit { get; private set; }

		public QueryComponent StreetNumber { get; private set; }

		public QueryComponent CrossStreet { get; private set; }

		public QueryComponent StreetName { get; private set; }

		public QueryComponent Postcode { get; private set; }

		public QueryComponentCollection(StructuredAutocompleteGeocoderArgs args)
		{
			if (!string.IsNullOrEmpty(args.Units))
			{
				var unit = new AddressUnit(UnitType.Unit, args.Units);
				Unit = new QueryComponent(QueryComponentType.Unit, args.Units, 0, AddressQueryGraph.SubstituteType.Unit, unit);
				_components.Add(Unit);
			}

			if (!string.IsNullOrEmpty(args.StreetNumber))
			{
				var subStreetInfo = new SubStreetInfo
				{
					DisplayStreetNumber = args.StreetNumber,
					StreetNumber = args.StreetNumber
				};

				StreetNumber = new QueryComponent(QueryComponentType.StreetNumber, args.StreetNumber, 1, AddressQueryGraph.SubstituteType.StreetNumber, subStreetInfo);
				_components.Add(StreetNumber);
			}

			if (!string.IsNullOrEmpty(args.CrossStreet))
			{
				if (!string.IsNullOrEmpty(args.StreetName))
				{
					CrossStreet = new QueryComponent(QueryComponentType.CrossStreet, args.CrossStreet, 2, AddressQueryGraph.SubstituteType.Street | AddressQueryGraph.SubstituteType.StreetNonPrefix, null);
					_components.Add(CrossStreet);
				}
				else
				{
					// A cross street given without a street name is not kept as a cross street. It
					// becomes the street name and gets order 3 below.
					args.StreetName = args.CrossStreet;
					args.CrossStreet = null;
				}
			}

			if (!string.IsNullOrEmpty(args.StreetName))
			{
				StreetName = new QueryComponent(QueryComponentType.StreetName, args.StreetName, 3, AddressQueryGraph.SubstituteType.Street | AddressQueryGraph.SubstituteType.StreetNonPrefix, null);
				_components.Add(StreetName);
			}

			// Subregions come before regions, and each comma-separated piece is trimmed. Empty
			// pieces are skipped without using up an order value. For example, Subregions ["Soho,
			// London"] and Regions ["UK"] give Soho 5, London 6 and UK 7.
			int priority = 0;
			var regions = new List<string>();
			if (args.Subregions != null)
				regions.AddRange(args.Subregions);
			if (args.Regions != null)
				regions.AddRange(args.Regions);
			foreach (string region in regions)
			{
				foreach (string t in region.Split(','))
				{
					string trimmed = t.Trim();
					if (!string.IsNullOrEmpty(trimmed))
					{
						_components.Add(new QueryComponent(QueryComponentType.Region, trimmed, 5 + priority, AddressQueryGraph.SubstituteType.Region | AddressQueryGraph.SubstituteType.RegionNonPrefix, null));
						++priority;
					}
				}
			}

			if (!string.IsNullOrEmpty(args.Postcode))
			{
				// Placed right after the last region: with three regions the postcode gets 5 + 3 =
				// 8.
				Postcode = new QueryComponent(QueryComponentType.Postcode, args.Postcode, 5 + RegionCount, AddressQueryGraph.SubstituteType.PostCode, null);
				_components.Add(Postcode);
			}
		}

		public QueryComponentCollection(QueryComponentCollection other)
		{
			if (other.Unit != null)
			{
				Unit = other.Unit.Clone();
				_components.Add(Unit);
			}

			if (other.StreetNumber != null)
			{
				StreetNumber = other.StreetNumber.Clone();
				_components.Add(StreetNumber);
			}

			if (other.CrossStreet != null)
			{
				CrossStreet = other.CrossStreet.Clone();
				_components.Add(CrossStreet);
			}

			if (other.StreetName != null)
			{
				StreetName = other.StreetName.Clone();
				_components.Add(StreetName);
			}

			// Components are added in this fixed sequence, not in the other collection's current
			// list order. Regions are cloned into the list only, since they have no named
			// property.
			foreach (var component in other.Regions)
			{
				_components.Add(component.Clone());
			}

			if (other.Postcode != null)
			{
				Postcode = other.Postcode.Clone();
				_components.Add(Postcode);
			}
		}

		public void ApplyProfile(NormalizationProfile normalizationProfile)
		{
			AddressFormatFlags formatFlags = normalizationProfile.AddressFormatFlags;

			// With StreetNumLast the value 4 lies between the street name's 3 and the first
			// region's 5. Otherwise it is 1, as set at construction.
			int streetNumberPriority = (formatFlags & AddressFormatFlags.StreetNumLast) != 0 ? 4 : 1;
			if (StreetNumber != null)
				StreetNumber.Order = streetNumberPriority;

			_components.Sort();
		}

		public int GetIndexOffsetForComponent(QueryComponent component)
		{
			// Sums the lengths of all components before this one, plus 2 per component, as if the
			// values were joined with a two-character separator. For example, unit "5" and street
			// number "12" before the street name give (1+2)+(2+2) = 7. A component not in the list
			// gives IndexOf -1, so the offset is 0.
			int index = _components.IndexOf(component) - 1;
			int offset = 0;
			while (index >= 0)
			{
				offset += _components[index].Value.Length + 2;
				index--;
			}
			return offset;
		}
	}
}
