using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Geocoding
{
	public partial class AutocompleteGeocoder
	{
		/// <summary>
		/// A repository without autocomplete indexes: the streets of its street tables whose name
		/// holds the words of the primary query (the last one maybe cut short), in the regions the
		/// query names, scored as the index's streets are.
		/// </summary>
		static SearchResult FindStreetTableResults(LocalRepository repo, AutocompleteGeocoderBaseArgs args, TokenizedQuery tokenizedQuery,
			Country country, List<AutocompleteGeocoderSuggestion> suggestions, int limit)
		{
			// Only one-line queries are searched here; excluded streets or any other query form
			// end the search with nothing added.
			if ((args.ExcludedResultTypes & ExcludedResults.Streets) != 0 || !(tokenizedQuery is OneLineTokenizedQuery))
				return SearchResult.SearchCompleted;

			var found = new List<AutocompleteGeocoderSuggestion>();
			foreach (SimpleRepository simple in repo.GetRepositoriesForCountry(country))
			{
				NormalizationProfile profile;
				try
				{
					profile = simple.GetNormalizationProfile(country);
				}
				catch (Exceptions.DataProblemException)
				{
					// A repository whose normalization profile can't be read is still searched,
					// with the default profile.
					profile = NormalizationProfile.GetDefaultNormalizationProfile();
				}
				// Parsing depends on the repository and profile, so the primary query, numbers and
				// regions are recomputed for each one.
				tokenizedQuery.ParseForCountry(repo, country, simple.Id, profile);

				string name = tokenizedQuery.PrimaryQuery.Query;
				// Only a number at the very start of the primary query is cut off. For example,
				// "12, Main" has a number at 0 of length 2, which leaves ", Main" and then "Main".
				var number = tokenizedQuery.PossibleStreetNumbers.Find(match => match.Index == 0);
				if (number != null)
					name = name.Substring(number.Index + number.Length).TrimStart(',', ' ');
				if (name.Length < MinimumQueryLength)
					continue;

				// Asking for one more than the limit lets a single table show that there are more
				// than limit streets.
				foreach (GeocodeAddress street in GBMarshalHelper.SearchStreets(name, simple.Id, country, limit + 1))
				{
					var regions = ArrayUtils.FindAll(new[] { street.City, street.Region }, region => !string.IsNullOrEmpty(region));
					// Every region query must start the street's city or region, ignoring case.
					// With no region queries, every street passes.
					if (!tokenizedQuery.RegionQueries.TrueForAll(query => ArrayUtils.Exists(regions,
						region => region.StartsWith(query.Query, StringComparison.OrdinalIgnoreCase))))
						continue;
					var suggestion = new AutocompleteGeocoderSuggestion
					{
						ResultType = ResultType.Street,
						Name = street.Street,
						SearchedName = name,
						Suffix = GetSuggestionSuffixFromRegions(new List<string>(regions), street.PostalCode),
						Regions = regions,
						Subregions = new string[0],
						PostCode = street.PostalCode,
						Country = country,
						AddressFormatFlags = profile.AddressFormatFlags,
						Location = street.Location,
						Intersection = street.Intersection,
						Units = new AddressUnit[0],
						RegionMatches = new RegionMatchInformation(),
						PrimaryQueryMatchErrors = new List<MatchError>(),
					};
					// A typed number the street has is kept with the suggestion, placed where the
					// street's geocode in its city places it.
					if (number != null)
					{
						int typed;
						// The number is kept only when it parses as an int within
						// MinNumber..MaxNumber, so "12a" is not kept.
						if (int.TryParse(number.StreetNumberInfo.StreetNumber, out typed) && typed >= street.MinNumber && typed <= street.MaxNumber)
						{
							suggestion.StreetNumber = typed;
							suggestion.StreetNumberFull = number.StreetNumberInfo.StreetNumber;
							var query = new Internal.gb_geocode_addr { number = typed, country = (int)country, street = StringUtil.StringToHGlobalUTF8(street.Street),
								city = StringUtil.StringToHGlobalUTF8(street.City), state = StringUtil.StringToHGlobalUTF8(street.Region) };
							// The UTF-8 strings are native allocations that Cleanup frees, even
							// when the search throws.
							try
							{
								using (var allocator = new GeocoderAllocator())
									foreach (var placed in Internal.GeoCoderIntDesktop.SearchDatabase(SEARCH_TYPE.CITY, allocator, new[] { (int)simple.Id, -1 }, query, null))
										if (placed.number == typed)
										{
											suggestion.Location = placed.LatLon;
											// FromXY takes longitude first, then latitude.
											suggestion.Intersection = LatLon.FromXY(placed.intersect_lon, placed.intersect_lat);
											break;
										}
							}
							finally
							{
								query.Cleanup();
							}
						}
					}
					found.Add(suggestion);
				}
			}

			// Streets from all tables are scored together, so the limit keeps the best across
			// tables.
			AutocompleteGeocoderConfidenceEngine.CalculateConfidences(found, tokenizedQuery, args.LocationHint);
			List<AutocompleteGeocoderSuggestion> sorted = AutocompleteGeocoderConfidenceEngine.SortResults(found);
			suggestions.AddRange(ArrayUtils.Take(sorted, limit));
			return sorted.Count > limit ? SearchResult.TooManyResults : SearchResult.SearchCompleted;
		}
	}
}
