/*
 * Builds a tokenized query from address components that were already separated, normalizing each
 * value on construction. It turns them into the same primary-query, postcode, unit, street-number
 * and cross-street candidates as the free-text query, with offsets taken from the component
 * collection. Regions and postcode candidates are fixed in the constructor. Everything else waits
 * for ParseForCountry, which applies the country's normalization profile before building the query
 * graph. An explicit unit, street number or cross street component is used instead of searching
 * the street name.
 */
using System;
using Zennetia.GeoBase.Normalization;
using System.Linq;
using Zennetia.GeoBase.Repositories;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase;

namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// Represents a fully tokenized structured address query
	/// </summary>
	internal class StructuredTokenizedQuery : TokenizedQuery
	{
		private QueryComponentCollection _queryComponents;

		public StructuredTokenizedQuery(QueryComponentCollection queryComponents, AutocompleteGeocoder.ExcludedResults excludedResults)
		{
			// Works on its own copy of the collection, then normalizes every value before regions
			// and postcodes are derived.
			_queryComponents = new QueryComponentCollection(queryComponents);
			_excludedResultTypes = excludedResults;

			ArrayUtils.ForEach(_queryComponents, component => component.Value = AutocompleteGeocoder.NormalizeQueryString(component.Value, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieWithQueryTreeSafeIndexing));
			PreBuildQuery();
		}

		public StructuredTokenizedQuery(StructuredTokenizedQuery other)
			: base(other)
		{
			_queryComponents = new QueryComponentCollection(other._queryComponents);
		}

		public override TokenizedQuery Copy()
		{
			return new StructuredTokenizedQuery(this);
		}

		#region Overrides of Object

		public override string ToString()
		{
			// This is empty until ParseForCountry builds the graph.
			if (QueryGraph == null)
			{
				return string.Empty;
			}

			return QueryGraph.OriginalQuery;
		}

		#endregion

		public override void ParseForCountry(LocalRepository repo, Country country, uint? fileNo, NormalizationProfile normalizationProfile)
		{
			CurrentRepository = repo;

			// The profile flags and postcoder are set first, then BuildQuery runs, then the
			// postcode is extracted. Extraction reads CurrentPostcoder, PossiblePostcodes and
			// PrimaryQuery.
			if (!IsMileMarker)
			{
				AddressFormatFlags = normalizationProfile.AddressFormatFlags;

				Country = country;
				CreatePostcoder(fileNo, country);

				BuildQuery(normalizationProfile);
				ExtractPrimaryQueryPostcode();
			}
		}

		private void PreBuildQuery()
		{
			RegionQueries = GetRegionSubQueries();

			var postcodeComponent = _queryComponents.Postcode;
			if (postcodeComponent != null)
			{
				var offset = _queryComponents.GetIndexOffsetForComponent(postcodeComponent);
					
				PossiblePostcodes = new List<SubQuery>
				{
					new SubQuery
					{
						Query = postcodeComponent.Value,
						Offset = offset
					},
				};
			}
			else
			{
				// With no postcode component, every region is a postcode candidate, and
				// PossiblePostcodes refers to the same list object as RegionQueries.
				PossiblePostcodes = RegionQueries;
			}
		}

		private void BuildQuery(NormalizationProfile normalizationProfile)
		{
			// The profile is applied before the graph is built, so the graph sees the adjusted
			// components.
			_queryComponents.ApplyProfile(normalizationProfile);
			var addressUnitDetector = normalizationProfile.AddressUnitDetector;
			QueryGraph = new AddressQueryGraph(_queryComponents);

			var streetNameComponent = _queryComponents.StreetName;
			var streetNameOffset = streetNameComponent != null ? _queryComponents.GetIndexOffsetForComponent(streetNameComponent) : 0;
			if (streetNameComponent != null)
			{
				PrimaryQuery = new SubQuery { Query = streetNameComponent.Value, Offset = streetNameOffset };
				PossiblePrimaryQueries = new List<SubQuery> { PrimaryQuery };
			}

			// Without a street name, the first region becomes the primary query. With neither,
			// PrimaryQuery stays null and PossiblePrimaryQueries is not assigned here.
			if (PrimaryQuery == null && RegionQueries.Count > 0)
			{
				PrimaryQuery = RegionQueries[0];
			}

			if (PrimaryQuery != null)
			{
				PossiblePrimaryQueries = new List<SubQuery> { PrimaryQuery };
			}


			var unitComponent = _queryComponents.Unit;
			// With no detector, PossibleUnits is not assigned here.
			if (addressUnitDetector != null)
			{
				if (unitComponent != null)
				{
					PossibleUnits = addressUnitDetector.FindPossibleUnits(unitComponent.Value);

					var unitOffset = _queryComponents.GetIndexOffsetForComponent(unitComponent);
					ArrayUtils.ForEach(PossibleUnits, possibleUnit => possibleUnit.Index += unitOffset);

					// A unit component the detector cannot read is still kept whole, as one plain
					// Unit match at the component's offset.
					if (PossibleUnits.Count == 0)
					{
						var unitMatch = new AddressUnitDetector.AddressUnitMatch
											{
												Index = unitOffset,
												Length = unitComponent.Value.Length,
												Unit = new AddressUnit(UnitType.Unit, unitComponent.Value)
											};

						PossibleUnits.Add(unitMatch);
					}
				}
				else if (streetNameComponent != null)
				{
					// Without a unit component, units are searched inside the street name and
					// shifted by its offset.
					PossibleUnits = addressUnitDetector.FindPossibleUnits(streetNameComponent.Value);
					ArrayUtils.ForEach(PossibleUnits, possibleUnit => possibleUnit.Index += streetNameOffset);
				}
			}

			// A query with neither a street number nor a street name still ends with an empty
			// list.
			PossibleStreetNumbers = new List<StreetNumberMatch>();
			var streetNumberComponent = _queryComponents.StreetNumber;
			if (streetNumberComponent != null)
			{
				// The explicit component yields at most one match, found at index 0 of its value
				// and then shifted to the component's offset.
				var streetNumberMatch = GetNumbersFromToken(streetNumberComponent.Value, 0);
				if (streetNumberMatch != null)
				{
					PossibleStreetNumbers.Add(streetNumberMatch);

					var streetNumberOffset = _queryComponents.GetIndexOffsetForComponent(streetNumberComponent);
					ArrayUtils.ForEach(PossibleStreetNumbers, possibleStreetNumber => possibleStreetNumber.Index += streetNumberOffset);
				}
			}
			else if (streetNameComponent != null)
			{
				PossibleStreetNumbers = ParsePossibleStreetNumbers(streetNameComponent.Value);
				ArrayUtils.ForEach(PossibleStreetNumbers, possibleStreetNumber => possibleStreetNumber.Index += streetNameOffset);
			}

			var crossStreetComponent = _queryComponents.CrossStreet;
			// When cross streets are excluded without a component, or neither component exists,
			// CrossStreets is not assigned here.
			if ((_excludedResultTypes & AutocompleteGeocoder.ExcludedResults.CrossStreets) == 0)
			{
				if (crossStreetComponent != null)
				{
					var streetFirstIndex = _queryComponents.GetIndexOffsetForComponent(crossStreetComponent);
					// The match spans the value plus two more characters, and only the first
					// street is filled in.
					var streetFirstLength = crossStreetComponent.Value.Length + 2;

					CrossStreets = new List<CrossStreetMatch>
									  {
										  new CrossStreetMatch
											  {
												  Index = streetFirstIndex,
												  Length = streetFirstLength,

												  FirstStreetIndex = streetFirstIndex,
												  FirstStreetLength = streetFirstLength
											  }
									  };
					// The cross street is offered as a primary query only when a primary query
					// already exists.
					if (PossiblePrimaryQueries != null)
					{
						PossiblePrimaryQueries.Add(new SubQuery { Offset = streetFirstIndex, Query = crossStreetComponent.Value });
					}
				}
				else if (streetNameComponent != null)
				{
					CrossStreets = ParseCrossStreetMatches(streetNameComponent.Value, normalizationProfile.CrossStreetRegex);
					ArrayUtils.ForEach(CrossStreets, crossStreet => crossStreet.Index += streetNameOffset);
				}
			}
			else if (crossStreetComponent != null)
			{
				// Supplying a cross street while excluding cross-street results is treated as a
				// caller error.
				throw new ArgumentException("Arguments included cross streets, but excluded cross street results.");
			}
		}

		private List<SubQuery> GetRegionSubQueries()
		{
			var regionsList = new List<SubQuery>();

			foreach (var region in _queryComponents.Regions)
			{
				var index = _queryComponents.GetIndexOffsetForComponent(region);

				regionsList.Add(new SubQuery
				{
					Query = region.Value,
					Offset = index
				});
			}

			return regionsList;
		}

		private void ExtractPrimaryQueryPostcode()
		{
			// This runs only with exactly one candidate and no street name: either the explicit
			// postcode, or a lone region when there is no postcode component.
			if (PossiblePostcodes.Count == 1 && _queryComponents.StreetName == null)
			{
				var presumed = PossiblePostcodes[0];
				PrimaryQueryPostcode = new PostCodeData(presumed.Query, presumed.Query, CurrentPostcoder, Country);

				if (!string.IsNullOrEmpty(PrimaryQueryPostcode.MatchedPostCode))
				{
					// The postcode becomes primary only when nothing else did, as in a query made
					// of just a postcode component.
					if (PrimaryQuery == null)
					{
						PrimaryQuery = presumed;
					}
					return;
				}
			}

			PrimaryQueryPostcode = null;
		}

		public override int QueryLength
		{
			get
			{
				// Separators are not counted, so "12" and " main st " give 2 + 7 = 9.
				var lengths = ArrayUtils.ConvertAll(_queryComponents, component => component.Value.Trim().Length);
				return ArrayUtils.Aggregate(lengths, (accumulator, length) => accumulator + length);
			}
		}

		public override SubQuery PrimaryQuery
		{
			// Unlike the one-line query this is unguarded, and it stays null if neither BuildQuery
			// nor a matched postcode sets it.
			get;
			protected set;
		}

		public override string LastRegion
		{
			get
			{
				// Regions are taken in collection order; an empty string means there is no region.
				var regions = ArrayUtils.FindAll(_queryComponents, component => component.Type == QueryComponentType.Region);
				var lastComponent = ArrayUtils.LastOrNull(regions);

				if (lastComponent == null)
				{
					return string.Empty;
				}

				return lastComponent.Value;
			}
		}

		public override bool IsPossibleRegionQuery
		{
			get { return _queryComponents.StreetName == null; }
		}

		internal override LocationTrieSearchOperation.AllowedComponentChanges AllowedComponentChanges
		{
			get { return LocationTrieSearchOperation.AllowedComponentChanges.ExplicitOnly; }
		}

		public override PostCodeData PrimaryQueryPostcode
		{
			get;
			protected set;
		}
	}
}
