/*
 * Converts geocoder results into LocationSearchSuggestion objects and keeps a per-country registry
 * of external geocoders. ACGCQueryHelper maps AutocompleteGeocoderSuggestion fields almost
 * directly, and turns the result types a search asks for into exclusion flags. FGCQueryHelper maps
 * GeocodeAddress results and runs one reverse geocode per result to recover full region names, a
 * region level and a street link. Region levels use -999 for unknown, zero and up for entries in
 * Regions, and negative values for entries in Subregions. ExternalGeocoders is a single shared
 * instance that locks its mapping on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
	internal class ACGCQueryHelper
	{
		#region Search helper methods

		/// <summary>
		/// Builds one LocationSearchSuggestion per input, in order. RegionLevel is kept only for
		/// region results and is -999 for every other type.
		/// </summary>
		public static LocationSearchSuggestion[] ConvertSuggestions(AutocompleteGeocoderSuggestion[] suggestions)
		{
			return ArrayUtils.ConvertAll(suggestions, (suggestion) =>
			{
				var resultType = GetResultTypeFromSuggestion(suggestion.ResultType);
				var newSuggestion = new LocationSearchSuggestion
				{
					Name = suggestion.Name,
					ResultType = resultType,
					Location = suggestion.Location,
					Intersection = suggestion.Intersection,
					BoundingBox = suggestion.BoundingBox,
					Confidence = suggestion.Confidence,
					StreetNumberFull = suggestion.StreetNumberFull,
					StreetName = GetStreetNameFromSuggestion(suggestion),
					Regions = GetRegionsFromSuggestion(suggestion),
					Subregions = GetSubregionsFromSuggestion(suggestion),
					RegionLevel = (resultType == LocationSearch.ResultType.Region) ? suggestion.RegionLevel : -999,
					PostCode = suggestion.PostCode,
					Country = suggestion.Country,
					DisplayText = suggestion.FormattedAddress,
					DisplayTextWithCountry = suggestion.FormattedAddressWithCountry,
					Address = suggestion.Address,
					Units = suggestion.Units,
					StreetNumber = suggestion.StreetNumber
				};

				// Only suggestions with street data get a link, picked by their street number.
				if(suggestion.StreetData != null)
				{
					StreetLink streetLink = suggestion.StreetData.LinkForStreetNumber(suggestion.StreetNumber, suggestion.StreetNumberFull);
					newSuggestion.SetLink(streetLink);
				}

				return newSuggestion;
			});
		}

		/// <summary>
		/// Region and post code map to their LocationSearch counterparts; every other type, mile
		/// markers included, becomes Street.
		/// </summary>
		private static LocationSearch.ResultType GetResultTypeFromSuggestion(AutocompleteGeocoder.ResultType resultType)
		{
			if(resultType == AutocompleteGeocoder.ResultType.Region)
				return LocationSearch.ResultType.Region;
			if(resultType == AutocompleteGeocoder.ResultType.PostCode)
				return LocationSearch.ResultType.PostCode;
			return LocationSearch.ResultType.Street;
		}

		/// <summary>
		/// Only street and mile marker results carry a street name; for other types Name holds
		/// something else, so null is returned.
		/// </summary>
		private static string GetStreetNameFromSuggestion(AutocompleteGeocoderSuggestion suggestion)
		{
			var nameIsStreet = (suggestion.ResultType == AutocompleteGeocoder.ResultType.Street ||
			                    suggestion.ResultType == AutocompleteGeocoder.ResultType.MileMarker);
			if (!nameIsStreet)
				return null;
			return suggestion.Name;
		}

		/// <summary>
		/// A region result at level zero or above is itself a region, so its name is put first:
		/// Name "X" with Regions [Y, Z] gives [X, Y, Z]. All other results keep Regions unchanged.
		/// </summary>
		private static string[] GetRegionsFromSuggestion(AutocompleteGeocoderSuggestion suggestion)
		{
			if (suggestion.ResultType != AutocompleteGeocoder.ResultType.Region || suggestion.RegionLevel < 0)
			{
				return suggestion.Regions;
			}
			else {
				return ArrayUtils.Concat(new[] {suggestion.Name}, suggestion.Regions);
			}
		}

		/// <summary>
		/// Mirrors the region case: a region result with a negative level is a subregion, so its
		/// name is put first in Subregions. A null Subregions becomes an empty array here, while
		/// the regions method returns Regions as it is.
		/// </summary>
		private static string[] GetSubregionsFromSuggestion(AutocompleteGeocoderSuggestion suggestion)
		{
			if (suggestion.ResultType != AutocompleteGeocoder.ResultType.Region || suggestion.RegionLevel >= 0)
			{
				return suggestion.Subregions ?? new string[0];
			}
			else {
				return ArrayUtils.Concat(new[] { suggestion.Name }, (suggestion.Subregions == null) ? new string[0] : suggestion.Subregions);
			}
		}

		/// <summary>
		/// Each result type missing from args.ResultTypes becomes an exclusion flag; a search for
		/// streets only excludes Regions and PostCodes.
		/// </summary>
		public static AutocompleteGeocoder.ExcludedResults GetExcludedResultTypesForArgs(LocationSearchBaseArgs args)
		{
			var exclusions = AutocompleteGeocoder.ExcludedResults.None;
			if((args.ResultTypes & LocationSearch.ResultType.Region) == 0)
				exclusions |= AutocompleteGeocoder.ExcludedResults.Regions;
			
			if((args.ResultTypes & LocationSearch.ResultType.Street) == 0)
				exclusions |= AutocompleteGeocoder.ExcludedResults.Streets;
			
			if((args.ResultTypes & LocationSearch.ResultType.PostCode) == 0)
				exclusions |= AutocompleteGeocoder.ExcludedResults.PostCodes;
			
			return exclusions;	
		}
		#endregion
	}

	internal class FGCQueryHelper
	{
		#region Search helper methods

		/// <summary>
		/// Reverse geocodes at the result's location, or else at its bounding box center, and skips
		/// that step when neither exists. Street numbers of zero or below become -1 with a null
		/// full number, and empty subregions are dropped.
		/// </summary>
		public static LocationSearchSuggestion[] ConvertSuggestions(GeocodeAddress[] results, LocationSearchBaseArgs args)
		{
			return ArrayUtils.ConvertAll(results, (suggestion) =>
			{
				// We have to do a reverse geocode to get some information that FGC doesn't give us.
				var bestLatlon = (suggestion.Location != LatLon.Empty) ? suggestion.Location :
					(suggestion.BoundingBox != null) ? suggestion.BoundingBox.Center :
					LatLon.Empty;
				var rgc = (bestLatlon != LatLon.Empty) ? GeoCoder.ReverseGeoCodeFull(bestLatlon) : null;
				var rgcAddress = (rgc != null) ? rgc.Address : null;
				var rgcRegionLevel = GetRegionLevelFromRgc(suggestion, rgcAddress);

				var newSuggestion = new LocationSearchSuggestion
				{
					ResultType = GetResultTypeFromSuggestion(suggestion),
					Location = suggestion.Location,
					Intersection = suggestion.Intersection, 
					BoundingBox = suggestion.BoundingBox,
					Confidence = GetConfidenceFromSuggestion(suggestion, args),
					StreetNumberFull = (suggestion.Number > 0) ? suggestion.Number.ToString() : null,
					StreetNumber = (suggestion.Number > 0) ? suggestion.Number : -1,
					StreetName = string.IsNullOrEmpty(suggestion.Street) ? null : suggestion.Street,
					Regions = GetRegionsFromSuggestion(suggestion, rgcAddress, rgcRegionLevel),
					Subregions = ArrayUtils.FindAll(suggestion.Subregions, (subregion) => { return !string.IsNullOrEmpty(subregion); }),
					RegionLevel = GetRegionLevelFromSuggestion(suggestion, rgcRegionLevel),
					PostCode = string.IsNullOrEmpty(suggestion.PostalCode) ? null : suggestion.PostalCode,
					Country = suggestion.Country,
					DisplayText = suggestion.FormattedAddress,
					DisplayTextWithCountry = suggestion.ToString(),
					Address = suggestion.ToGeocodeResult().FoundAddress
				};
				// Runs after the initializer because the name is built from the fields set above.
				newSuggestion.SetNameFromOtherFields();

				// The reverse geocode's street link is attached only to street results.
				if(rgc != null && newSuggestion.ResultType == LocationSearch.ResultType.Street)
				{
					newSuggestion.SetLink(rgc.StreetLink);
				}

				return newSuggestion;
			});
		}

		/// <summary>
		/// Weights distance to the location hint at 20% and match confidence at 80%: a distance
		/// score of 0.5 and a confidence of 0.9 give 0.1 + 0.72 = 0.82.
		/// </summary>
		private static double GetConfidenceFromSuggestion(GeocodeAddress address, LocationSearchBaseArgs args)
		{
			return GetDistanceScore(address, args) * 0.2 + address.ConfidenceIgnoringAbsentParts * 0.8;
		}

		/// <summary>
		/// Falls back to the bounding box center when the result has no point location.
		/// </summary>
		private static double GetDistanceScore(GeocodeAddress address, LocationSearchBaseArgs args)
		{
			var queryLocation = address.Location;
			if(queryLocation == LatLon.Empty && address.BoundingBox != null)
			{
				queryLocation = address.BoundingBox.Center;
			}

			return MathUtil.GetDistanceDissipationScore(queryLocation, args.LocationHint);
		}

		/// <summary>
		/// A postal code match takes precedence; otherwise a result with no street is treated as a
		/// region.
		/// </summary>
		private static LocationSearch.ResultType GetResultTypeFromSuggestion(GeocodeAddress address)
		{
			if(address.MatchType == GeoCodeMatch.MATCH_ZIP)
			{
				return LocationSearch.ResultType.PostCode;
			}
			else if(string.IsNullOrEmpty(address.Street))
			{
				return LocationSearch.ResultType.Region;
			}
			else
			{
				return LocationSearch.ResultType.Street;
			}
		}

		/// <summary>
		/// This method can also be used to get the regions for a forward geocode. The only issue is that
		/// it can only give us back the region that matched. It won't give us the full name of the place
		/// (for example "Christchurch (CBD)").
		/// So if there is no RGC address we fall back on the FGC version of this method.
		/// </summary>
		private static string[] GetRegionsFromSuggestion(GeocodeAddress suggestion, Address rgc, int regionLevel)
		{
			// Level -999 means the names couldn't be aligned with the reverse geocode, so the
			// forward geocode regions are used. A negative level starts from the first region.
			// With Regions [A, B, C], level 1 gives [B, C], level -1 gives [A, B, C] and level 3
			// gives an empty array.
			if(rgc != null && regionLevel != -999)
			{
				var regions = rgc.Regions;
				var substituteLevel = Math.Max(regionLevel, 0);
				if(substituteLevel < regions.Length)
				{
					var r = new List<string>(regions);
					return r.GetRange(substituteLevel, regions.Length - substituteLevel).ToArray();
				}
				else
				{
					return new string[0];
				}
			}
			else
			{
				return GetRegionsFromSuggestion(suggestion);
			}
		}

		/// <summary>
		/// Builds regions from the forward geocode alone and leaves out City when it is null or
		/// empty.
		/// </summary>
		private static string[] GetRegionsFromSuggestion(GeocodeAddress suggestion)
		{
			if (string.IsNullOrEmpty(suggestion.City)) 
			{
				return new [] { suggestion.Region };
			}
			else
			{
				return new[] { suggestion.City, suggestion.Region };
			}
		}

		/// <summary>
		/// Only region results get a level. The reverse geocode's level is preferred, and the match
		/// type is the fallback.
		/// </summary>
		private static int GetRegionLevelFromSuggestion(GeocodeAddress address, int rgcRegionLevel)
		{
			var regionLevel = -999;
			if (GetResultTypeFromSuggestion(address) == LocationSearch.ResultType.Region)
			{
				regionLevel = rgcRegionLevel;
				if (regionLevel == -999)
				{
					// Last resort attempt to determine a region level
					regionLevel = GetFallbackRegionLevel(address);
				}
			}
			return regionLevel;
		}

		/// <summary>
		/// This works backwards from the end of the region names given and from the end of the regions
		/// in the RGC address. It not only determines what type of region we're matching, but also works out
		/// what region level our results is on by checking the sub-regions and whether the name of the original
		/// region has been altered.
		/// </summary>
		private static int GetRegionLevelFromRgc(GeocodeAddress address, Address rgc)
		{
			// Names are ordered subregions first, then city and region, with empties removed, and
			// they are matched from the last one. The index i is shared, so matching left
			// unfinished in Regions carries on into SubRegions. For names [S, C, R], Regions [C,
			// R] and SubRegions [T, S], Regions match R and C and leave i at 0; SubRegions then
			// match S at index 1, giving 1 - 2 = -1.
			if(rgc != null)
			{
				var suggestionRegions = ArrayUtils.FindAll(ArrayUtils.Concat(address.Subregions, GetRegionsFromSuggestion(address)), region => !string.IsNullOrEmpty(region));
				int i = suggestionRegions.Length - 1;
				var rgcRegions = rgc.Regions;
				int level;
				if(FindRegionIndexInArray(rgcRegions, suggestionRegions, ref i, out level))
				{
					// Every name matched within Regions; level is the index where the first name
					// matched.
					return level;
				}
				var rgcSubregions = rgc.SubRegions;
				if(FindRegionIndexInArray(rgcSubregions, suggestionRegions, ref i, out level))
				{
					// Now we have to adjust to place regions from the bottom of the list.
					return level - rgcSubregions.Length;
				}
			}
			// Also returned when some names are found in neither array.
			return -999;
		}

		/// <summary>
		/// Walks searchRegions from its end and uses up one name from regionsToMatch at each exact,
		/// case-sensitive match, skipping entries that don't match. It returns true, with level at
		/// the index of the last name used up, once all names are matched. On false,
		/// regionsToMatchIndex keeps the progress made.
		/// </summary>
		private static bool FindRegionIndexInArray(string[] searchRegions, string[] regionsToMatch, ref int regionsToMatchIndex, out int level)
		{
			for(level = searchRegions.Length - 1; level >= 0 && regionsToMatchIndex >= 0; level--)
			{
				if(searchRegions[level] == regionsToMatch[regionsToMatchIndex])
				{
					regionsToMatchIndex--;
					if(regionsToMatchIndex < 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Falls back on the match type: suburb -1, city 0, region 1, state 2, and -999 for any
		/// other type.
		/// </summary>
		private static int GetFallbackRegionLevel(GeocodeAddress address)
		{
			if(address.MatchType == GeoCodeMatch.MATCH_CITY)
			{
				// CityLevel
				return 0;    
			}
			if(address.MatchType == GeoCodeMatch.MATCH_STATE
				|| address.MatchType == GeoCodeMatch.MATCH_STATE_ALONE)
			{
				// StateLevel
				return 2;   
			}
			if(address.MatchType == GeoCodeMatch.MATCH_REGION)
			{
				// RegionLevel
				return 1; 
			}
			if(address.MatchType == GeoCodeMatch.MATCH_SUBURB)
			{
				// SuburbLevel
				return -1;        
			}
			
			return -999;
		}
		#endregion


		/// <summary>
		/// True only when the flag for the suggestion's own type is set in args.ResultTypes.
		/// </summary>
		public static bool DoesSuggestionMatchResultTypes(LocationSearchSuggestion suggestion, LocationSearchBaseArgs args)
		{
			return (suggestion.ResultType == LocationSearch.ResultType.Street &&
			        (args.ResultTypes & LocationSearch.ResultType.Street) > 0) ||
			       (suggestion.ResultType == LocationSearch.ResultType.Region &&
			        (args.ResultTypes & LocationSearch.ResultType.Region) > 0) ||
			       (suggestion.ResultType == LocationSearch.ResultType.PostCode &&
			        (args.ResultTypes & LocationSearch.ResultType.PostCode) > 0);
		}
	}
	
	/// <summary>
	/// One shared instance; the mapping is static and every method locks it, so concurrent calls
	/// don't interleave.
	/// </summary>
	internal class ExternalGeocoders:IExternalGeocoders
	{
		internal static ExternalGeocoders Instance { get { return m_instance; } }

		private static readonly ExternalGeocoders m_instance = new ExternalGeocoders();

		static Dictionary<Country, IExternalGeocoder> m_externalGeocoderCountryMapping = new Dictionary<Country,IExternalGeocoder>();

		private ExternalGeocoders()
		{ 
		}

		/// <summary>
		/// Fills only countries that have no mapping yet, so per-country choices made earlier stay,
		/// and calling it again doesn't replace an earlier default.
		/// </summary>
		public void SetDefaultExternalGeocoder(IExternalGeocoder defaultGeocoder)
		{
			lock(m_externalGeocoderCountryMapping)
			{
				foreach(Country country in EnumUtil<Enum>.GetValues<Country>())
				{
					if(!m_externalGeocoderCountryMapping.ContainsKey(country))
						m_externalGeocoderCountryMapping.Add(country, defaultGeocoder);
				}
			}
		}
			
		/// <summary>
		/// Replaces any existing mapping for the country, whether it came from the default or from
		/// an earlier call.
		/// </summary>
		public void SetExternalGeocoderForCountry(IExternalGeocoder externalGeocoder, Country country)
		{
			lock (m_externalGeocoderCountryMapping)
			{
				if(m_externalGeocoderCountryMapping.ContainsKey(country))
					m_externalGeocoderCountryMapping.Remove(country);
				m_externalGeocoderCountryMapping.Add(country, externalGeocoder);
			}
		}

		/// <summary>
		/// Returns null for a country with no mapping, including after RemoveAllExternalGeocoders.
		/// </summary>
		public IExternalGeocoder GetExternalGeocoderForCountry(Country country)
		{
			lock (m_externalGeocoderCountryMapping)
			{
				if(m_externalGeocoderCountryMapping.ContainsKey(country))
				{
					return m_externalGeocoderCountryMapping[country];
				}
				return null;
			}
		}

		/// <summary>
		/// Clears defaults and per-country choices alike; a later SetDefaultExternalGeocoder maps
		/// every country again.
		/// </summary>
		public void RemoveAllExternalGeocoders()
		{
			lock (m_externalGeocoderCountryMapping)
			{
				m_externalGeocoderCountryMapping.Clear();
			}
		}
	}
}
