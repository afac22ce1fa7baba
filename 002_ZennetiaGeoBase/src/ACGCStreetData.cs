/*
 * Collects the street offsets that match an autocomplete query into child street results and
 * keeps, for each result, its region matches, postcodes and preferred fake zips.
 * AddOffsetWithValidation hands AddOffset a validator delegate that sets a child's search state,
 * checks for duplicates, optionally builds a cross street, validates the child and drops redundant
 * offsets. The validation outcome for each 64-bit key made from the query location key and a fake
 * zip is cached in three collections that every child of this object shares, so repeated
 * candidates skip revalidation. Children that share a Key are merged in MergeWithExistingChild,
 * which picks the better region match and street number search. Cross street results get their Key
 * from an id taken from an R-tree of nearby intersections with overlapping names. Where a street
 * number was searched, the fake zip on the side of the street that holds that number sets the
 * preferred regions and postcode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Measurement;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
	internal sealed class ACGCStreetData : StreetData
	{
        /// <summary>
        /// Copied to children by CreateEmptyChild and overwritten from cached MatchInformation in
        /// ValidateStreet, or taken from the incoming result in MergeWithExistingChild.
        /// </summary>
        internal Zennetia.GeoBase.Geocoding.TokenizedQuery.PostCodeData SearchedPostCodeData;
        /// <summary>
        /// Bit flags that CrossStreetsBothFailStrictMatchingConditions and FindApproximateNameMatch
        /// test with a bitwise AND. The Permissive default applies until a caller narrows it.
        /// </summary>
        internal Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches AllowedMatches =
			Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches.Permissive;

        /// <summary>
        /// Source of the searched street number. AddOffsetWithValidation replaces a null from the
        /// candidate with an empty SubStreetInfo, because LocationForStreetNumber() and
        /// ShouldFilterDuplicate read its members.
        /// </summary>
        internal Zennetia.GeoBase.Addresses.SubStreetInfo SearchedSubStreetInfo;
        /// <summary>
        /// Gives -1 when no sub-street info is set. AddStreetOffset and IsRedundantResult treat any
        /// value of 0 or more as searched, while TryGetPreferredFakeZipForSearchedNumber and
        /// LinkForStreetNumber need a value above 0.
        /// </summary>
        internal int SearchedNumber
		{
			get
			{
				if (SearchedSubStreetInfo != null)
				{
					return SearchedSubStreetInfo.ProcessedStreetNumberAsInt;
				}
				return -1;
			}
		}

        /// <summary>
        /// Null means no number was searched. MergeWithExistingChild compares the lengths of these
        /// strings to prefer the longer, more specific search.
        /// </summary>
        internal string SearchedNumberFull
		{
			get
			{
				if (SearchedSubStreetInfo != null)
				{
					return SearchedSubStreetInfo.ProcessedStreetNumber;
				}
				return null;
			}
		}

        /// <summary>
        /// Set on a child only by LoadCrossStreetDetails, or shared with a new child by
        /// CreateEmptyChild. When it is non-null, Key, decomposition, fake zip counting and
        /// GetBestFakeZip all follow their cross street paths.
        /// </summary>
        internal Zennetia.GeoBase.Geocoding.CrossStreetDetails CrossStreetDetails
		{
			get { return _crossStreetDetails; }
		}

        /// <summary>
        /// Null for plain street results. Otherwise this is the collated name that
        /// LoadCrossStreetDetails wrote back into the shared details.
        /// </summary>
        internal string CrossStreet
		{
			get
			{
				if (_crossStreetDetails == null)
				{
					return null;
				}
				return _crossStreetDetails.CrossStreetNameMatched;
			}
		}

        /// <summary>
        /// Starts at int.MaxValue, so the Math.Min in MergeWithExistingChild adopts the first real
        /// cost it sees.
        /// </summary>
        internal int SearchCost = int.MaxValue;

        /// <summary>
        /// CreateEmptyChild copies this reference, so a child may share its list with the parent.
        /// LoadCrossStreetDetails and FindApproximateNameMatch build new lists before they add
        /// errors.
        /// </summary>
        internal List<Zennetia.GeoBase.Geocoding.MatchError> StreetMatchErrors;

        /// <summary>
        /// Set by AddStreetOffset whenever an offset is added; nothing in this class clears it.
        /// </summary>
        internal bool HasUnprocessedOffsets;

        /// <summary>
        /// Assigned by DecomposeStreetsBySuburb to each piece that splitting this result produces.
        /// </summary>
        internal ACGCStreetData ParentData;

        internal bool IsPrefix;

        /// <summary>
        /// Marks the temporary result that LoadCrossStreetDetails builds for the second street of
        /// an intersection.
        /// </summary>
        internal bool IsCrossStreetChild;

        /// <summary>
        /// Set when a cross street query turns out to name the same offset twice and is handled as
        /// a plain street. MergeWithExistingChild ORs it, so once set on a merged result it stays
        /// set.
        /// </summary>
        internal bool IsStreetResultFromCrossStreetQuery;

        /// <summary>
        /// MergeWithExistingChild clears it, because adding offsets or regions makes any stored
        /// suggestion out of date.
        /// </summary>
        internal Zennetia.GeoBase.Geocoding.AutocompleteGeocoderSuggestion CachedSuggestion;

        /// <summary>
        /// Set by AddMatchingName when the matched name is FirstName. FinaliseCrossStreetDetails
        /// copies it into the cross street candidate.
        /// </summary>
        internal bool IsPrimaryNameMatch;

        /// <summary>
        /// Called by ValidateStreet when it rejects a child without validating, because every one
        /// of the child's keys has already failed. The flag reports whether that earlier failure
        /// had skipped lazily loaded nodes.
        /// </summary>
        internal delegate void OffsetSkippedValidationFunction(ACGCStreetData streetData, bool validationDidSkipLazyLoadingNodes);

		/// <summary>
		/// Returning false rejects the street. skipRegionValidation is true when ValidateStreet has
		/// already applied cached MatchInformation. wasRegionValidationError is read as "stop
		/// matching" and decides whether a rejection is cached, and matchInformation, when set, is
		/// cached for later candidates with the same key.
		/// </summary>
		internal delegate bool OffsetValidationFunction(ACGCStreetData streetData, string primaryQueryMatched,
		                                                bool skipRegionValidation, bool allowLazyLoadedSubstituteValidation, out bool wasRegionValidationError,
		                                                out bool validationDidSkipLazyLoadingNodes, out MatchInformation matchInformation);

        /// <summary>
        /// The region matches and postcode data cached per validation key, so a later candidate on
        /// the same key reuses the first result.
        /// </summary>
        internal class MatchInformation
		{
            public Zennetia.GeoBase.Geocoding.RegionMatchInformation RegionMatches;
            public Zennetia.GeoBase.Geocoding.TokenizedQuery.PostCodeData SearchedPostCodeData;
        }

        /// <summary>
        /// The region matches last recorded for each offset. DecomposeStreetsBySuburb uses them to
        /// give each piece the matches of its own first street.
        /// </summary>
        private Dictionary<uint, Zennetia.GeoBase.Geocoding.RegionMatchInformation> _alternateRegionLevelMatches;

        /// <summary>
        /// The fuzzy error that the last FindApproximateNameMatch call added. It is kept so the
        /// next call can remove it before it adds a new one.
        /// </summary>
        private Zennetia.GeoBase.Geocoding.MatchError _bestWordDistanceError;

        /// <summary>
        /// Static, so ids increase across all instances and two cross street results never get the
        /// same id from it. Post-increment makes the first id 0.
        /// </summary>
        private static int __crossStreetIdCounter;

        private Zennetia.GeoBase.Geocoding.CrossStreetDetails _crossStreetDetails;

		/// <summary>
		/// Used to differentiate cross street objects.
		/// This is used in the Key fo the object to ensure
		/// differentiation.
		/// </summary>
		private int _crossStreetId;

		/// <summary>
		/// Built lazily in GetCrossStreetId on the object that receives offsets. It holds one item
		/// per accepted cross street candidate so that nearby intersections with shared names can
		/// share an id.
		/// </summary>
		private Zennetia.GeoBase.Indexes.RTree _crossStreetLocations;

		/// <summary>
		/// Used to determine if we need to remove a parent crossstreetDetails.
		/// It will never get cleared back to 0 once we have some cross streets
		/// but that doesn't matter. We don't expect a full decent at the same time
		/// as street results.
		/// </summary>
		private int _crossStreetChildCount;
		
		/// <summary>
		/// Per fake zip count of street sides. IncrementCount and MergeCounts change it only when
		/// this result has cross street details, and GetBestFakeZipFromCounts reads it.
		/// </summary>
		private Dictionary<uint, int> BestFakeZipCounts = new Dictionary<uint, int>();

        /// <summary>
        /// Distinct region match objects seen by this result. AddAlternateRegionMatches appends
        /// only when it is told the match is new, and FindMatchingRegionMatches searches it in
        /// insertion order.
        /// </summary>
        private List<Zennetia.GeoBase.Geocoding.RegionMatchInformation> _allRegionMatches = new List<Zennetia.GeoBase.Geocoding.RegionMatchInformation>();

		/// <summary>
		/// Postcode of the fake zip that holds the searched number. When it is set, Postcodes
		/// returns only this value and AllowedPostcodes moves it to the front.
		/// </summary>
		private string _preferredPostcode;

        /// <summary>
        /// Cache key for the LocationForStreetNumber fields below, together with
        /// _cachedStreetNumberOffsetCount. Adding an offset changes Offsets.Count and so
        /// invalidates the cache.
        /// </summary>
        private int _cachedStreetNumber;

		/// <summary>
		/// IsRedundantResult increments this after it writes a newly found location into the cache,
		/// so the cache still counts as current once Offsets grows by one.
		/// </summary>
		private int _cachedStreetNumberOffsetCount;

		/// <summary>
		/// Fake zips whose street side contains the searched number. While it is empty,
		/// AddStreetOffset and UpdateRegionsForReorderedStreets may still replace the regions, and
		/// MatchesPreferredRegions accepts every match.
		/// </summary>
		private Set<uint> _preferredFakeZipsForSearchedNumber = new Set<uint>();

        private LatLon _cachedStreetNumberLocation = LatLon.Empty;

        private LatLon _cachedStreetNumberIntersectionLocation = LatLon.Empty;

        private string _cachedStreetNumberMatched = string.Empty;

        /// <summary>
        /// -1 means no link is known. LocationForStreetNumberAtOffset sets it only for the number
        /// being cached, and LinkForStreetNumber uses it only when it is 0 or more.
        /// </summary>
        private int _cachedLinkIndexForStreetNumber = -1;

        /// <summary>
        /// Feature info of the offset whose link index is cached, which LinkForStreetNumber passes
        /// to LocalStreetLink.
        /// </summary>
        private FeatureInfo _cachedFeatureInfoForStreetNumber;

        private Zennetia.GeoBase.Geocoding.RegionMatchInformation _regionMatches;

		/// <summary>
		/// Filled lazily by AllowedPostcodes. AddNewFakeZip and CopyRegionsFrom reset it to null so
		/// that it is computed again.
		/// </summary>
		private string[] _allowedPostcodes;
		
		/// <summary>
		/// Keys from MakeLongKey that failed validation with the stop flag set. The three
		/// validation caches are created together on the first AddOffsetWithValidation call and
		/// shared by every child validated through this object.
		/// </summary>
		private Set<ulong> _fakeZipsFailingValidation;
		
		/// <summary>
		/// Failing keys whose validation skipped lazily loaded nodes. The skipped-validation
		/// callback reports this.
		/// </summary>
		private Set<ulong> _fakeZipsWithSkippedLazyLoading;
		
		/// <summary>
		/// MatchInformation per key that passed. Only single-key children are stored here.
		/// </summary>
		private Dictionary<ulong, MatchInformation> _fakeZipsPassingValidation;
		
        internal ACGCStreetData(Country country, string[] searchedNames) : base(country, searchedNames)
		{
		}

        /// <summary>
        /// The search fields of this class are set separately, by CreateEmptyChild.
        /// </summary>
        internal ACGCStreetData(StreetData baseData, Country country)
			: base(baseData, country)
		{
		}

        /// <summary>
        /// The child shares the parent's search state by reference: the error list, region matches,
        /// sub-street info and cross street details are the same objects, not copies.
        /// </summary>
        internal override StreetData CreateEmptyChild()
		{
			return new ACGCStreetData(this, Country)
			       	{
			       		SearchedPostCodeData = this.SearchedPostCodeData,
			       		RegionMatches = this.RegionMatches,
			       		SearchedSubStreetInfo = this.SearchedSubStreetInfo,
			       		SearchCost = this.SearchCost,
			       		StreetMatchErrors = this.StreetMatchErrors,
						AllowedMatches = this.AllowedMatches,
						_crossStreetDetails = this._crossStreetDetails,
						IsStreetResultFromCrossStreetQuery = this.IsStreetResultFromCrossStreetQuery
			       	};
		}
		
        /// <summary>
        /// Counts children with cross street details that AddNewChild added. Merges do not change
        /// it, and nothing here decrements it.
        /// </summary>
        internal int NumberOfCrossStreets
		{
			get { return _crossStreetChildCount; }
		}
		
        /// <summary>
        /// Uses the location trie normalization level, so street names compare equal to queries
        /// that were normalized at that level.
        /// </summary>
        protected override string NormalizeStreetName(string name)
		{
			return Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.NormalizeQueryString(
				name, Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
		}
		
        /// <summary>
        /// Each assignment recomputes MatchesNonPreferredRegions on the object itself. Because the
        /// same object can be shared between results and the validation cache, the flag reflects
        /// whichever result set it last. For example, with preferred zips {7} and matched zips {3,
        /// 4} the flag is true.
        /// </summary>
        internal Zennetia.GeoBase.Geocoding.RegionMatchInformation RegionMatches
		{
			get
			{
				return _regionMatches;
			}
			set
			{
				_regionMatches = value;
				if (_regionMatches != null)
				{
					_regionMatches.MatchesNonPreferredRegions = !MatchesPreferredRegions(_regionMatches);
				}
			}
		}
		
		/// <summary>
		/// When a preferred postcode exists, a one-element array holding it replaces the base list.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public override string[] Postcodes
		{
			get
			{
				if (_preferredPostcode != null)
				{
					return new [] { _preferredPostcode };
				}
				return base.Postcodes;
			}
		}

		/// <summary>
		/// Both the out value and the return value are null when no preferred postcode is set.
		/// Otherwise the short postcode is expanded using the searched number and the street names.
		/// </summary>
		internal string GetFullPreferredPostcode(out string shortPostcode)
		{
			shortPostcode = _preferredPostcode;
			return shortPostcode != null
				? Zennetia.GeoBase.Postcoder.GetFullPostcodeFromShortPostcode(FileNo, Country, shortPostcode, SearchedNumber, Names)
				: shortPostcode;
		}

		/// <summary>
		/// Restricts the postcodes to those of the best region fake zips when they are a strict
		/// subset. For example, FakeZips {1, 2, 3} with best {2} gives only the postcode of fake
		/// zip 2. Only the counts are compared, so sets of equal size fall back to the base
		/// postcodes.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal string[] AllowedPostcodes
		{
			get
			{
				if (_allowedPostcodes == null)
				{
					Set<uint> bestFakeZips = GetBestFakeZipsForRegions();
					if (bestFakeZips.Count > 0 && bestFakeZips.Count != FakeZips.Count)
					{
						uint[] bestMatchesFakeZip = bestFakeZips.IntersectionWith(FakeZips).ToArray();
						Set<string> postcodes = new Set<string>(ArrayUtils.ConvertAll(
							bestMatchesFakeZip, fakezip => Zennetia.GeoBase.GBMarshalHelper.ReadFakeZipCached(FileNo, (int)fakezip).Postcode));

						_allowedPostcodes = postcodes.ToArray();
					}
					else
					{
						_allowedPostcodes = base.Postcodes;
					}

					// Move the preferred postcode to the first position.
					if (!String.IsNullOrEmpty(_preferredPostcode))
					{
						int preferredPostCodeIndex = Array.IndexOf(_allowedPostcodes, _preferredPostcode);
						if (preferredPostCodeIndex > 0)
						{
							string first = _allowedPostcodes[0];
							_allowedPostcodes[0] = _preferredPostcode;
							_allowedPostcodes[preferredPostCodeIndex] = first;
						}
					}
				}

				return _allowedPostcodes;
			}
		}
		
        /// <summary>
        /// Splits a result into geometry groups, one result each. Cross street results and results
        /// with no grouping are returned whole, as a single-element array.
        /// </summary>
        internal ACGCStreetData[] DecomposeStreetsBySuburb()
		{
			if(_crossStreetDetails != null)
			{
                return new[] { this };
			}
			
			IEnumerable<List<uint>> streetGroups = DecomposeStreetsByGeometry();
			if (streetGroups == null)
			{
                return new[] { this };
			}
			
            StreetData[] results = CreateDecomposedStreetsArray(streetGroups);

            return Array.ConvertAll(results, delegate(StreetData result)
			{
                ACGCStreetData streetResult = (ACGCStreetData)result;
				
				// Pieces whose first street offset has recorded region matches take those matches
				// instead of the parent's.
				if (_alternateRegionLevelMatches != null)
				{
					uint offset = streetResult.StreetList[0].FeatureInfo.offset;
					if (_alternateRegionLevelMatches.ContainsKey(offset))
					{
						streetResult.RegionMatches = _alternateRegionLevelMatches[offset];
					}
				}
				
				streetResult.ParentData = this;
				
				return streetResult;
			});
		}
		
        /// <summary>
        /// The filter keeps a piece when the parent has no searched number, or the parent finds no
        /// location for it, or the piece itself locates the number. Otherwise the piece is kept
        /// only if its fake zips meet the better region zips.
        /// </summary>
        private StreetData[] CreateDecomposedStreetsArray(IEnumerable<List<uint>> streetGroups)
		{
			bool noStreetsHaveNumber = SearchedNumber < 0 || !LocationForStreetNumber().IsValid;
			
			Set<uint> bestFakeZips = GetFakeZipsThatAreBetterThanOtherRegionMatches();

			Func<StreetData, bool> filterFunction = delegate(StreetData newData)
			{
				// Loads the piece's streets and fake zips first, because both the number lookup
				// and the FakeZips test below depend on them.
				newData.QueryStreetsAndLoadFakeZips();
				
				if (!noStreetsHaveNumber &&
				    !((ACGCStreetData)newData).LocationForStreetNumber(SearchedNumber, SearchedNumberFull).IsValid)
				{
					return newData.FakeZips.Intersects(bestFakeZips);
				}
				return true;
			};

			return CreateDecomposedStreetsArray(streetGroups, filterFunction);
		}

        /// <summary>
        /// Returns an empty set when there are no region matches or only one, unlike
        /// GetBestFakeZipsForRegions, which falls back to FakeZips or the single match's zips.
        /// </summary>
        private Set<uint> GetFakeZipsThatAreBetterThanOtherRegionMatches()
		{
			if(HasNoRegionMatches() || _allRegionMatches.Count == 1)
			{
				return new Set<uint>();
			}
			
			return GetBestFakeZipsForRegionsWithMultipleRegionMatches();
		}

		/// <summary>
		/// The validator runs its steps in order. Sub-street info is set first because the
		/// duplicate check compares it. The cross street is loaded before street validation.
		/// Finalising the cross street sets the id that Key uses. The redundancy test therefore
		/// comes last.
		/// </summary>
		internal ACGCStreetData AddOffsetWithValidation(Zennetia.GeoBase.Geocoding.AutocompleteCandidate candidate, bool requiresStreetNumberMatch,
								OffsetValidationFunction validationFunction, OffsetSkippedValidationFunction validationSkippedFunc)
		{
			if (_fakeZipsFailingValidation == null)
			{
				_fakeZipsFailingValidation = new Set<ulong>();
				_fakeZipsPassingValidation = new Dictionary<ulong, MatchInformation>();
				_fakeZipsWithSkippedLazyLoading = new Set<ulong>();
			}
			
			OffsetValidator addValidator = delegate(StreetData childStreetData)
			{
                ACGCStreetData childData = childStreetData as ACGCStreetData;
				childData.SearchedSubStreetInfo = candidate.SubStreetInfoMatched ?? new SubStreetInfo();
				
                // A duplicate with the same unit search and no new cross street is accepted
                // without further validation; only its search text is updated.
                if(ShouldFilterDuplicate(childData, candidate))
				{
					return true;
				}

				childData.StreetMatchErrors = candidate.PrimaryQueryMatchErrors;
				childData.IsPrefix = candidate.IsPrefix;
				
				// Names are captured before the cross street is loaded and passed to
				// FinaliseCrossStreetDetails as the first street's full name list.
				string[] candidateNames =  new string[0];
				Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate location = null;
				
				if (candidate.CrossStreetDetails != null)
				{
					candidateNames = childData.Names;
					location = LoadCrossStreetDetails(childData, candidate, requiresStreetNumberMatch, validationFunction, validationSkippedFunc);
					
					if (location == null)
					{
						return false;
					}

					// Both parts of the query named the same offset, so the candidate is rewritten
					// as a plain street query on the cross street name.
					if (location.IntersectsSelf)
					{
						candidate.PrimaryQueryMatched = candidate.CrossStreetDetails.CrossStreetNameMatched;
						candidate.CrossStreetDetails = null;
						location = null;
						// Decomposition is based on location matching,
						// we need streets to decompose.
						childData.IsStreetResultFromCrossStreetQuery = true;
					}
				}

				if (!ValidateStreet(childData, candidate, candidate.PrimaryQueryMatched, requiresStreetNumberMatch, 
				                    validationFunction, validationSkippedFunc))
				{
					return false;
				}
				
				if (location != null)
				{
					// A rejection here happens after ValidateStreet may already have cached a
					// passing result for these keys.
					if (!FinaliseCrossStreetDetails(childData, candidate, location, candidateNames) ||
					    childData.CrossStreetsBothFailStrictMatchingConditions())
					{
						return false;
					}
				}
				
				// Must follow FinaliseCrossStreetDetails, because for cross streets childData.Key
				// depends on the id that method assigns.
				bool isRedundantResult = IsRedundantResult(childData.Key, candidate.Offset, childData.RegionMatches.Cost);
				childData.EnsureRegionsLoaded();
				
				return !isRedundantResult;
			};

			return (ACGCStreetData)AddOffset(candidate.Offset, addValidator);
		}
		
		/// <summary>
		/// Returns true when the incoming candidate adds nothing to an existing duplicate: neither
		/// side brings a cross street the other lacks, and the sub-street info is equal. Otherwise
		/// the duplicate link is cleared so that the child is processed as new.
		/// </summary>
		private bool ShouldFilterDuplicate(ACGCStreetData childData, Zennetia.GeoBase.Geocoding.AutocompleteCandidate candidate)
		{
			if (childData.Duplicate != null)
			{
				ACGCStreetData duplicateData = childData.Duplicate as ACGCStreetData;

				bool containsCrossStreet = false;

				if (candidate.CrossStreetDetails != null)
				{
					// For a cross street candidate, it differs from the duplicate unless the
					// duplicate already holds this exact offset pair, in the same order.
					containsCrossStreet = duplicateData.CrossStreetDetails == null
						|| !duplicateData.CrossStreetDetails.AllCandidates.Exists(location =>
						                                                          location.Offset1 == candidate.Offset
						                                                          && location.Offset2 == candidate.CrossStreetDetails.Offset);
				}
				else if (duplicateData.CrossStreetDetails != null)
				{
					containsCrossStreet = true;
				}
				
				if (!containsCrossStreet && childData.SearchedSubStreetInfo.Equals(duplicateData.SearchedSubStreetInfo))
				{
					childData.UpdateSearchText(new [] { candidate.PrimaryQueryMatched }, false);
					return true;
				}
				
                // Set the duplicate to null if the new result has a better unit number or has a cross street.
                childData.Duplicate = null;
			}

			return false;
		}
		
		/// <summary>
		/// Returns null when the cross street fails validation. For an intersection with itself it
		/// returns a marker that has only Offset1 and IntersectsSelf set, without validating. On
		/// success it writes the collated name, errors and street back into the candidate's shared
		/// details and records the offset pair there.
		/// </summary>
		private Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate LoadCrossStreetDetails(
			ACGCStreetData childData, Zennetia.GeoBase.Geocoding.AutocompleteCandidate candidate, bool requiresStreetNumberMatch,
			OffsetValidationFunction validationFunction, OffsetSkippedValidationFunction validationSkippedFunc)
		{
			if (candidate.Offset == candidate.CrossStreetDetails.Offset)
			{
				return new Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate
				       	{
				       		Offset1 = candidate.Offset,
				       		IntersectsSelf = true
				       	};
			}
			
            // The always-true validator makes the cross street child without any of the checks in
            // AddOffsetWithValidation; ValidateStreet below is its only check.
            ACGCStreetData crossStreet = (ACGCStreetData)MakeChildData(new[] { candidate.CrossStreetDetails.Offset },
			                                                      delegate { return true; });
			
			crossStreet.IsCrossStreetChild = true;
			crossStreet.StreetMatchErrors = candidate.CrossStreetDetails.CrossStreetMatchErrors;
			crossStreet.SearchedSubStreetInfo = new SubStreetInfo();
			
			if (!ValidateStreet(crossStreet, candidate, candidate.CrossStreetDetails.CrossStreetNameMatched,
			                    requiresStreetNumberMatch, validationFunction, validationSkippedFunc))
			{
				return null;
			}
		
			crossStreet.PrepareNames();
			
			candidate.CrossStreetDetails.CrossStreetNameMatched = crossStreet.CollatedName;
			candidate.CrossStreetDetails.CrossStreetMatchErrors = crossStreet.StreetMatchErrors;
			candidate.CrossStreetDetails.CrossStreet = crossStreet;

            var loc = new Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate
			{
				Locations = candidate.CrossStreetDetails.Locations,
				Offset1 = candidate.Offset,
				Offset2 = candidate.CrossStreetDetails.Offset,
				StreetType1 = candidate.CrossStreetDetails.BaseStreetType1,
				StreetType2 = candidate.CrossStreetDetails.BaseStreetType2
			};
		
			candidate.CrossStreetDetails.AddLocation(loc);
			childData._crossStreetDetails = candidate.CrossStreetDetails;

			// A new list keeps the candidate's own error list unchanged while the child's errors
			// become primary errors followed by cross street errors.
			childData.StreetMatchErrors = new List<Zennetia.GeoBase.Geocoding.MatchError>(candidate.PrimaryQueryMatchErrors);
			childData.StreetMatchErrors.AddRange(crossStreet.StreetMatchErrors);

			return loc;
		}
		
		/// <summary>
		/// Returns false to reject the pair. It rejects when both streets share a primary name,
		/// when each street's names include the other's primary name, or when GetCrossStreetId
		/// finds the same pair inverted. A one-way overlap marks the location as a street merge.
		/// For example, if street A is named "main st" and "hwy 1" and cross street B has the
		/// primary name "hwy 1", then it is a merge.
		/// </summary>
		private bool FinaliseCrossStreetDetails(ACGCStreetData childData, Zennetia.GeoBase.Geocoding.AutocompleteCandidate candidate,
		                                        Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate location, string[] names2)
		{
			Set<string> matchedNames1 = new Set<string>(candidate.CrossStreetDetails.CrossStreet.PrimaryNames);
            Set<string> matchedNames2 = new Set<string>(childData.PrimaryNames);
			
			Set<string> allNames1 = new Set<string>(candidate.CrossStreetDetails.CrossStreet.Names);
			Set<string> allNames2 = new Set<string>(names2);
			
			// If the matched cross streets have the same name,
			// we are matching on a single street, like some
			// obscure country roads.
			if (matchedNames1.Intersects(matchedNames2))
			{
				return false;
			}
			
			bool containsPreferred1 = allNames2.Intersects(matchedNames1);
			bool containsPreferred2 = allNames1.Intersects(matchedNames2);
			
			if (containsPreferred1 && containsPreferred2)
			{
				return false;
			}
			
			if (containsPreferred1 || containsPreferred2)
			{
				location.IsStreetMerge = true;
			}

			location.IsStreet1PrimaryNameMatch = childData.IsPrimaryNameMatch;
			location.IsStreet2PrimaryNameMatch = candidate.CrossStreetDetails.CrossStreet.IsPrimaryNameMatch;

			bool shouldReject;
			childData._crossStreetId = GetCrossStreetId(location, matchedNames1, matchedNames2, out shouldReject);
			
			if(shouldReject)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Checks only this result's RegionMatches. A Neighbour error fails unless NearbyRegions is
		/// allowed. A postcode match from ShortFormMatchWithLastCharError up to, but not including,
		/// Nearby fails unless PostCodeErrors is allowed. This relies on the numeric order of
		/// PostCodeMatchType.
		/// </summary>
		private bool CrossStreetsBothFailStrictMatchingConditions()
		{
			if ((AllowedMatches & Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches.NearbyRegions) ==
				Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches.None &&
				RegionMatches.MatchErrors.Exists(error => error.ErrorType == Zennetia.GeoBase.Geocoding.MatchType.Neighbour))
			{
				return true;
			}

			if ((AllowedMatches & Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches.PostCodeErrors) ==
				Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches.None &&
				 (int)RegionMatches.PostCodeMatch >= (int)Zennetia.GeoBase.Geocoding.PostCodeMatchType.ShortFormMatchWithLastCharError &&
				 (int)RegionMatches.PostCodeMatch < (int)Zennetia.GeoBase.Geocoding.PostCodeMatchType.Nearby)
			{
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Returns false to reject. Cached failures are checked first, then the street number
		/// requirement, then cached passing matches are applied before the validation function
		/// runs. A null validation function accepts every street. Rejections are cached only when
		/// the function sets its stop flag.
		/// </summary>
		private bool ValidateStreet(ACGCStreetData childData, Zennetia.GeoBase.Geocoding.AutocompleteCandidate candidate, string primaryQueryMatched,
		                            bool requiresStreetNumberMatch, OffsetValidationFunction validationFunction,
		                            OffsetSkippedValidationFunction validationSkippedFunc)
		{
			// If all the fake zips for a group of offsets are the same value except for lazy loading,
			// and that fake zip has failed to be validated,
			// there is no need to bother validating it for later matches.
			bool shouldStopMatching = false;

			// Convert 32 bit locations keys and fake zips to 64 bit and check both ways
			Set<ulong> fakeZipsLong = new Set<ulong>(ArrayUtils.ConvertAll(childData.FakeZips.ToArray(),
			                                                               fakeZip => MakeLongKey(candidate.QueryLocationKey, fakeZip,
			                                                                                      candidate.AllowLazyLoadingSubstitutesForValidation)));

			if (_fakeZipsFailingValidation.HasSubset(fakeZipsLong))
			{
				// Only one key of the set is checked for the lazy-loading flag.
				bool validationDidSkipLazyLoadingNodes = _fakeZipsWithSkippedLazyLoading.Contains(fakeZipsLong.Any());
				validationSkippedFunc(childData, validationDidSkipLazyLoadingNodes);

				return false;
			}

			if (requiresStreetNumberMatch)
			{
				if (!childData.LocationForStreetNumber().IsValid)
				{
					return false;
				}
			}
			
			// Check if we matched on a fakezip that has already been processed. See if the result is the same, and avoid doing it again if so.
			// This increased performance significantly for autocomplete.
			MatchInformation matchInfo = null;

			// Cached passing results are used and stored only for a child with exactly one key, so
			// a result tied to one fake zip is never applied to a mixed set.
			if (fakeZipsLong.Count == 1)
			{
				_fakeZipsPassingValidation.TryGetValue(fakeZipsLong.Any(), out matchInfo);
			}
			
			bool fakeZipHasBeenValidated = matchInfo != null;
			
			if (fakeZipHasBeenValidated)
			{
				childData.RegionMatches = matchInfo.RegionMatches;
				childData.SearchedPostCodeData = matchInfo.SearchedPostCodeData;				
			}
			
			bool streetNumberValidationSkipsLazyLoadingNodes = false;
			MatchInformation foundMatchInfo = null;
			bool shouldRejectStreet = validationFunction != null && !validationFunction(childData, primaryQueryMatched, fakeZipHasBeenValidated,
			                                                                            candidate.AllowLazyLoadingSubstitutesForValidation,
			                                                     					out shouldStopMatching, out streetNumberValidationSkipsLazyLoadingNodes,
			                                                         				out foundMatchInfo);
			
				  
			// When lazy substitutes were not used and none were skipped, the outcome also holds
			// for the same zips queried with substitutes allowed. It is then stored under the
			// flagged key as well.
			bool matchOnMultipleSideStreets = !candidate.AllowLazyLoadingSubstitutesForValidation && !streetNumberValidationSkipsLazyLoadingNodes;
			
			if (shouldRejectStreet)
			{
				if (shouldStopMatching)
				{
					_fakeZipsFailingValidation.AddRange(fakeZipsLong);
					if (matchOnMultipleSideStreets)
					{
						// These flagged keys make a later substitute-allowed candidate on the same
						// zips skip validation.
						_fakeZipsFailingValidation.AddRange(ArrayUtils.ConvertAll(childData.FakeZips.ToArray(),
						                                                       fakeZip => MakeLongKey(candidate.QueryLocationKey, fakeZip, true)));
					}
					else if (streetNumberValidationSkipsLazyLoadingNodes)
					{
						_fakeZipsWithSkippedLazyLoading.AddRange(fakeZipsLong);
					}
				}
				return false;
			}
			
			// Keeps the first MatchInformation for a key, so later duplicate suggestions reuse the
			// region matches of the very first one.
			if (!fakeZipHasBeenValidated && fakeZipsLong.Count == 1)
			{
				// Default matchInformation to the current match only if it hasn't been created by validation func.
				// In other words, make sure that duplicate search suggestions have the matchInformation used with the very first suggestion.
				if(foundMatchInfo == null)
				{
					foundMatchInfo = new MatchInformation { RegionMatches = childData.RegionMatches, SearchedPostCodeData = childData.SearchedPostCodeData };
				}
				
				_fakeZipsPassingValidation[fakeZipsLong.Any()] = foundMatchInfo;
				if (matchOnMultipleSideStreets)
				{
					_fakeZipsPassingValidation[MakeLongKey(candidate.QueryLocationKey, childData.FakeZips.Any(), true)] = foundMatchInfo;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Cross street results are keyed by id, so the same two streets meeting at distant
		/// intersections stay separate, while items merged in GetCrossStreetId share an id and so
		/// merge. Id 5 gives "CrossStreet_5".
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal override string Key
		{
			get
			{
				if (_crossStreetDetails != null)
				{
					return GetCrossStreetKey(_crossStreetId);
				}
				
				return base.Key;
			}
		}
		
		private string GetCrossStreetKey(int crossStreetId)
		{
			return "CrossStreet_" + crossStreetId;
		}
				
		/// <summary>
		/// Side codes returned by GeoCoderInterop.GetSideOfStreetForNumber. Any value other than
		/// Left or Right makes GetPreferredFakeZipForSearchedNumberWithOffset return 0.
		/// </summary>
		private enum SideValue
		{
			Left = 0,
			Right = 1,
			None = 4
		}

		/// <summary>
		/// Packs value1 into the high 32 bits and value2 into the low 32 bits, with the flag in the
		/// top bit. For example, value1 5, value2 9 and the flag set give 0x8000000500000009.
		/// value1 must stay below 0x80000000 for the flag to be told apart.
		/// </summary>
		private static ulong MakeLongKey(uint value1, uint value2, bool value1Flag)
		{
			if (value1Flag)
			{
				value1 |= 0x80000000;
			}
			ulong longKey = ((ulong)value1) << 32;
			longKey |= value2;
			return longKey;
		}

		/// <summary>
		/// Applies only when the key already exists and a number was searched. The new offset is
		/// redundant when the existing result locates the number, the new offset does not, and the
		/// new region cost is not lower. When the new offset does locate it, its location replaces
		/// the existing cached one. In every other case the method returns false.
		/// </summary>
		private bool IsRedundantResult(string key, uint newOffset, double newRegionCost)
		{
			if (this._individualStreets.ContainsKey(key))
			{
				ACGCStreetData result = (ACGCStreetData)this._individualStreets[key];
				if (result.SearchedNumber >= 0)
				{
					// Calling this first fills the existing result's number cache before it is
					// compared with the new offset.
					bool hasStreetNumberMatch = result.LocationForStreetNumber().IsValid;
					string newStreetNumberMatched;
					StreetNumberLocation streetNumberResult = result.LocationForStreetNumberAtOffset(result.SearchedNumber, result.SearchedNumberFull, newOffset, out newStreetNumberMatched);
					
					bool newOffsetHasStreetNumberMatch = streetNumberResult.Display.IsValid;
					
					if (hasStreetNumberMatch && !newOffsetHasStreetNumberMatch)
					{
						return newRegionCost >= result.RegionMatches.Cost;
					}
					
					if (newOffsetHasStreetNumberMatch)
					{
						result._cachedStreetNumberLocation = streetNumberResult.Display;
						result._cachedStreetNumberIntersectionLocation = streetNumberResult.Intersection;
						result._cachedStreetNumberMatched = newStreetNumberMatched;
						result._cachedFeatureInfoForStreetNumber = new FeatureInfo
						                                           	{
						                                           		file = FileNo,
						                                           		offset = newOffset
						                                           	};
					}
					result._cachedStreetNumberOffsetCount++;
				}
				
			}
			return false;
		}

		/// <summary>
		/// The child's first offset gets its region matches recorded as a new match, so that a
		/// later merge can find them in _allRegionMatches.
		/// </summary>
		internal override StreetData AddNewChild(StreetData childData, string key)
		{
            ACGCStreetData addedData = (ACGCStreetData)base.AddNewChild(childData, key);
			addedData.AddAlternateRegionMatches(childData.Offsets.Any(), addedData.RegionMatches, true);
			
			if(addedData.CrossStreetDetails != null)
			{
				_crossStreetChildCount++;
			}
			
			return addedData;
		}

		/// <summary>
		/// Merges an incoming child into the existing result with the same key. It adds the
		/// streets, keeps the lower search cost, takes the incoming unit search when that is
		/// better, and chooses or merges region matches. It then records the matches used for this
		/// offset.
		/// </summary>
		internal override void MergeWithExistingChild(StreetData childData, uint offsetToAdd, string key)
		{
            ACGCStreetData dataToAdd = (ACGCStreetData)childData;
            ACGCStreetData existingData = (ACGCStreetData)_individualStreets[key];

			foreach (Street streetToAdd in dataToAdd.StreetList)
			{
				existingData.AddStreetOffset(streetToAdd);
			}

			existingData.CachedSuggestion = null;
			existingData.SearchCost = Math.Min(existingData.SearchCost, dataToAdd.SearchCost);
			
			// The existing result searched a unit it cannot locate, and the incoming one searched
			// none, so the incoming search info is taken.
			bool existingMissingUnit = existingData.SearchedNumberFull != null &&
			                           dataToAdd.SearchedNumberFull == null && !existingData.LocationForStreetNumber().IsValid;
			
			bool addedHasUnit = existingData.SearchedNumberFull == null && dataToAdd.SearchedNumberFull != null
			                    && dataToAdd.LocationForStreetNumber().IsValid;

			// The incoming unit search locates and is longer than the existing one. For example,
			// "3/12" wins over "12" when "3/12" resolves.
			bool outUsesBetterUnitSearch = dataToAdd.SearchedNumberFull != null && dataToAdd.LocationForStreetNumber().IsValid &&
			                               (!existingData.LocationForStreetNumber().IsValid || (existingData.SearchedNumberFull != null &&
			                                                                                  dataToAdd.SearchedNumberFull.Length >
			                                                                                  existingData.SearchedNumberFull.Length));
			
			bool shouldAddNewRegions = existingMissingUnit || addedHasUnit || outUsesBetterUnitSearch;

			if (shouldAddNewRegions)
			{
				existingData.SearchedSubStreetInfo = dataToAdd.SearchedSubStreetInfo;
				existingData.SearchedPostCodeData = dataToAdd.SearchedPostCodeData;
			}
			
			// This is to save memory. If the object already exists with the new regions,
			// and it is more penalised than the existing region.
            Zennetia.GeoBase.Geocoding.RegionMatchInformation newRegionMatches = dataToAdd.RegionMatches;
			
			// An equal match means the same region levels, the same errors and the same postcode
			// match type. If one exists, its object is reused and the incoming fake zips are
			// unioned into it, which saves memory.
			Zennetia.GeoBase.Geocoding.RegionMatchInformation existingMatchingRegionMatches =
				existingData.FindMatchingRegionMatches(newRegionMatches);
			
            if (existingMatchingRegionMatches != null)
			{
                if (existingMatchingRegionMatches.FakezipsMatched != newRegionMatches.FakezipsMatched)
				{
					if (existingMatchingRegionMatches.FakezipsMatched == null)
					{
                        existingMatchingRegionMatches.FakezipsMatched = new Set<uint>();
					}
					
					existingMatchingRegionMatches.FakezipsMatched.AddRange(newRegionMatches.FakezipsMatched);
					newRegionMatches = existingMatchingRegionMatches;
					newRegionMatches.MatchesNonPreferredRegions = !existingData.MatchesPreferredRegions(newRegionMatches);
				}
				else
				{
					newRegionMatches = existingMatchingRegionMatches;
				}

				existingData.MergeCounts(dataToAdd.BestFakeZipCounts);
			}
			else
			{
				double costOfNew = newRegionMatches.Cost;
				double costofExisting = existingData.RegionMatches.Cost;
				// A lower cost wins, and at equal cost the smaller PostCodeMatch value wins. In
				// both cases all regions are copied from the incoming result.
				if (costOfNew < costofExisting || 
				    (costOfNew == costofExisting && newRegionMatches.PostCodeMatch < existingData.RegionMatches.PostCodeMatch))
				{
					// New robustly better, we need to add this to the top.
					existingData.CopyRegionsFrom(dataToAdd);
				}
				// Add child is relatively less penalised, however it uses a street number that is better, or
				// has more regions matched and doesn't have a better street number.
				else if (!shouldAddNewRegions &&
				    newRegionMatches.RegionLevelsMatched.Count > existingData.RegionMatches.RegionLevelsMatched.Count &&
				    !existingData.SearchedSubStreetInfo.Equals(dataToAdd.SearchedSubStreetInfo))
				{
					existingData.CopyRegionsFrom(dataToAdd);
					existingData.SearchedSubStreetInfo = dataToAdd.SearchedSubStreetInfo;
				}
				else if (costOfNew == costofExisting)
				{
					existingData.MergeCounts(dataToAdd.BestFakeZipCounts);
				}
			}
			
            // The match is recorded in _allRegionMatches only when no equal one existed, which
            // keeps that list free of repeats.
            bool isNewRegionMatch = existingMatchingRegionMatches == null;
			existingData.AddAlternateRegionMatches(offsetToAdd, newRegionMatches, isNewRegionMatch);
			
			if (existingData.CrossStreetDetails != null)
			{
				existingData.CrossStreetDetails.AddLocations(dataToAdd.CrossStreetDetails);
			}

			existingData.IsStreetResultFromCrossStreetQuery = 
				existingData.IsStreetResultFromCrossStreetQuery || dataToAdd.IsStreetResultFromCrossStreetQuery;
		}

		/// <summary>
		/// FakeZips and the counts are copied before reinitialising, so that rebuilding uses the
		/// other street's zips. The regions and subregions rebuilt there are then overwritten by
		/// the other street's own.
		/// </summary>
		internal void CopyRegionsFrom(ACGCStreetData otherStreet)
		{
			RegionMatches = otherStreet.RegionMatches;
			SearchedPostCodeData = otherStreet.SearchedPostCodeData;
			FakeZips = new Set<uint>(otherStreet.FakeZips);
			BestFakeZipCounts = new Dictionary<uint, int>(otherStreet.BestFakeZipCounts);
			_regions = null;
			InitializeRegionsAndPostcodes();
			_regions = otherStreet._regions;
			_subregions = otherStreet._subregions;
			_allowedPostcodes= null;
			_preferredPostcode = otherStreet._preferredPostcode;
		}

        /// <summary>
        /// Returns the first stored match in insertion order that has equal region levels, equal
        /// errors and the same postcode match type, or null when there is none.
        /// </summary>
        private Zennetia.GeoBase.Geocoding.RegionMatchInformation FindMatchingRegionMatches(Zennetia.GeoBase.Geocoding.RegionMatchInformation matchInformation)
		{
            foreach (Zennetia.GeoBase.Geocoding.RegionMatchInformation match in _allRegionMatches)
			{
				if (AreMatchedRegionLevelsEqual(match, matchInformation) && match.PostCodeMatch == matchInformation.PostCodeMatch)
				{
					return match;
				}
			}
			return null;
		}
		
        private bool AreMatchedRegionLevelsEqual(Zennetia.GeoBase.Geocoding.RegionMatchInformation matches1, Zennetia.GeoBase.Geocoding.RegionMatchInformation matches2)
		{
			return ArrayUtils.AreEqual(matches1.RegionLevelsMatched, matches2.RegionLevelsMatched) &&
				ArrayUtils.AreEqual(matches1.MatchErrors, matches2.MatchErrors);
		}

        /// <summary>
        /// True when no preferred fake zip is known, when the match lists no fake zips, or when its
        /// fake zips include a preferred one.
        /// </summary>
        private bool MatchesPreferredRegions(Zennetia.GeoBase.Geocoding.RegionMatchInformation matchInformation)
		{
            return _preferredFakeZipsForSearchedNumber.Count == 0 ||
                matchInformation.FakezipsMatched == null ||
                matchInformation.FakezipsMatched.Count == 0 ||
				matchInformation.FakezipsMatched.Intersects(_preferredFakeZipsForSearchedNumber);
		}

        /// <summary>
        /// The last matches recorded for an offset win in the map. The list grows only when
        /// newMatch is true.
        /// </summary>
        private void AddAlternateRegionMatches(uint offset, Zennetia.GeoBase.Geocoding.RegionMatchInformation regionMatches, bool newMatch)
		{
			if (_alternateRegionLevelMatches == null)
			{
                _alternateRegionLevelMatches = new Dictionary<uint, Zennetia.GeoBase.Geocoding.RegionMatchInformation>();
			}
			
			_alternateRegionLevelMatches[offset] = regionMatches;
			
			if (newMatch)
			{
				_allRegionMatches.Add(regionMatches);
			}
		}
		
		/// <summary>
		/// Counts both sides, so a street whose left and right zips are the same adds 2 to that
		/// zip. It does nothing unless this result has cross street details.
		/// </summary>
		internal void AddStreetWithBestRegions(Street street)
		{
			IncrementCount(BestFakeZipCounts, street.LeftZip);
			IncrementCount(BestFakeZipCounts, street.RightZip);
		}
		
		internal void AddStreet(Street street)
		{
			AddStreetOffset(street);
			QueryStreets();
		}
		
		/// <summary>
		/// Adds the offset and any unseen fake zips. While no preferred zip is known, the offset
		/// whose side holds the searched number sets the regions, subregions and preferred postcode
		/// from that side's fake zip. Once a preferred zip is recorded, later offsets do not
		/// replace them here.
		/// </summary>
		private void AddStreetOffset(Street street)
		{
			uint offset = street.FeatureInfo.offset;
			Offsets.Add(offset);
			HasUnprocessedOffsets = true;
			
			uint bestZip = 0;
			if (SearchedNumber >= 0)
			{
				bestZip = GetPreferredFakeZipForSearchedNumberWithOffset(offset);
			}
			
			if (_preferredFakeZipsForSearchedNumber.Count == 0)
			{
				// Suburbs should only be if the unit is in this fakezip.
				_location = LatLon.Empty;
				if (bestZip > 0)
				{
					if (bestZip == street.LeftZip || bestZip == street.RightZip)
					{
						Zennetia.GeoBase.GBMarshalHelper.FakeZipInfo fakezipInfo = Zennetia.GeoBase.GBMarshalHelper.ReadFakeZipCached(FileNo, (int)bestZip);
						_regions = fakezipInfo.Regions;
						_subregions = fakezipInfo.Subregions;
						_preferredPostcode = fakezipInfo.Postcode;
					}
				}
			}

			if (bestZip > 0)
			{
				_preferredFakeZipsForSearchedNumber.Add(bestZip);
			}

			bool leftZipNotContained = !FakeZips.Contains(street.LeftZip);
			// The right zip is skipped when it equals the left zip, so one fake zip is never
			// loaded twice for the same street.
			bool rightZipNotContained = street.RightZip != street.LeftZip && !FakeZips.Contains(street.RightZip);

			if (!leftZipNotContained && !rightZipNotContained)
			{
				return;
			}
			
			if (leftZipNotContained)
			{
				AddNewFakeZip(street.LeftZip);
			}
			if (rightZipNotContained)
			{
				AddNewFakeZip(street.RightZip);
			}
		}

		/// <summary>
		/// EnsureRegionsLoaded runs before the zip is added. UpdateRegionsAndPostcodes then indexes
		/// _allPossibleRegions and _postcodes for each level of this zip.
		/// </summary>
		private void AddNewFakeZip(uint fakeZip)
		{
			EnsureRegionsLoaded();
			
			FakeZips.Add(fakeZip);

			_allowedPostcodes = null;

			Zennetia.GeoBase.GBMarshalHelper.FakeZipInfo fakeZipInfo =
				Zennetia.GeoBase.GBMarshalHelper.ReadFakeZipCached(FileNo, (int)fakeZip);
			UpdateRegionsAndPostcodes(fakeZipInfo);
		}

		/// <summary>
		/// Only sets IsPrimaryNameMatch; isFirst is not used.
		/// </summary>
		internal override void AddMatchingName(string name, bool isFirst)
		{
			if (name == FirstName)
			{
				IsPrimaryNameMatch = true;
			}
		}

		/// <summary>
		/// Only when FuzzyWord is allowed, it picks the name with the smallest word edit distance
		/// to any normalized query name, keeping the first found on ties and skipping negative
		/// results. Any error added by an earlier call is removed first. The list is then copied,
		/// so the parent's shared list is not changed, and the new FuzzyToken error is added. It
		/// returns null when nothing matched.
		/// </summary>
		internal override string FindApproximateNameMatch()
		{
			string matchedName = null;

			if(NormalizedSearchNames != null && ((int)AllowedMatches & (int)Zennetia.GeoBase.Geocoding.AutocompleteGeocoder.AllowedMatches.FuzzyWord) > 0)
			{
				Set<string> allNames = new Set<string>(_nameToBasename.Keys);
				int minEditDistance = -1;
				string matchedQueryName = null;

				foreach(string queryName in NormalizedSearchNames)
				{
					foreach(string searchedName in allNames)
					{
						string normalizedName = _nameToNormalizedName[searchedName];
						int editDistance = StringSimilarityUtil.WordEditDistance(queryName, normalizedName, 1, IsPrefix);

						if(editDistance < 0)
						{
							continue;
						}
						
						if(editDistance < minEditDistance || minEditDistance < 0)
						{
							minEditDistance = editDistance;
							matchedName = searchedName;
							matchedQueryName = queryName;
						}
					}
				}
				
				// The search will reject this match if the substring doesn't fully match.
				// Therefore we need to remove the match errors from the parent.
				if (_bestWordDistanceError != null)
				{
					StreetMatchErrors.Remove(_bestWordDistanceError);
					_bestWordDistanceError = null;
				}
				
				if(minEditDistance >= 0)
				{
					SearchText = matchedQueryName;
					StreetMatchErrors = new List<Zennetia.GeoBase.Geocoding.MatchError>(StreetMatchErrors);
					_bestWordDistanceError = new Zennetia.GeoBase.Geocoding.MatchError(Zennetia.GeoBase.Geocoding.MatchType.FuzzyToken, minEditDistance);
					StreetMatchErrors.Add(_bestWordDistanceError);
				}
			}

			AddMatchingName(matchedName, true);
			
			return matchedName;
		}

		internal override bool PrefersExactNameMatches
		{
			get { return true; }
		}
		
        /// <summary>
        /// Adds this zip's value at each region and subregion level to the per-level sets. An empty
        /// postcode is not added.
        /// </summary>
        private void UpdateRegionsAndPostcodes(Zennetia.GeoBase.GBMarshalHelper.FakeZipInfo fakeZipInfo)
		{
			for (int i = 0; i < fakeZipInfo.Regions.Length; i++)
			{
				_allPossibleRegions[i].Add(fakeZipInfo.Regions[i]);
			}
			
			for (int i = 0; i < fakeZipInfo.Subregions.Length; i++)
			{
				_allPossibleSubregions[i].Add(fakeZipInfo.Subregions[i]);
			}
			
			if (!String.IsNullOrEmpty(fakeZipInfo.Postcode))
			{
				_postcodes.Add(fakeZipInfo.Postcode);
			}
		}

		/// <summary>
		/// Rebuilds the postcodes and per-level region sets from every fake zip. Preferred zips are
		/// loaded first so that each zip step can choose the preferred regions. Without a
		/// disambiguator it returns true. With one, its result fills the regions only if no
		/// preferred zip already did, and the return value tells whether it produced a result.
		/// </summary>
		internal bool InitializeRegionsAndPostcodes(
			Func<Zennetia.GeoBase.Geocoding.RegionGraph, Zennetia.GeoBase.Geocoding.IndividualAutocompleteGeocoder.RegionDisambiguationResult> regionDisambiguator)
		{
			_postcodes = new Set<string>();
			
			Zennetia.GeoBase.Geocoding.RegionGraph regionGraph = null;
			bool firstFakezip = true;
			LoadPreferredFakeZipForSearchedNumber();
			bool hasRegionDisambiguator = regionDisambiguator != null;

			foreach (uint fakezip in FakeZips)
			{
				InitializeRegionsAndPostcodesFromFakezip(fakezip, firstFakezip, ref regionGraph, hasRegionDisambiguator);
				firstFakezip = false;
			}

			if (regionDisambiguator == null) 
			{
				return true;
			}
			
			regionGraph.FinalizeConstruction();
            Zennetia.GeoBase.Geocoding.IndividualAutocompleteGeocoder.RegionDisambiguationResult result = regionDisambiguator(regionGraph);
			
			if (result != null && _regions == null)
			{
				_subregions = result.Subregions;
				_regions = result.Regions;
			}
			
			return result != null;
		}
		
        /// <summary>
        /// The first zip sizes the per-level arrays and creates the region graph, so later zips are
        /// expected to have the same number of levels.
        /// </summary>
        private void InitializeRegionsAndPostcodesFromFakezip(uint fakezip, bool isFirst, ref Zennetia.GeoBase.Geocoding.RegionGraph regionGraph,
                                                              bool hasRegionDisambiguator)
		{
			Zennetia.GeoBase.GBMarshalHelper.FakeZipInfo fakeZip = Zennetia.GeoBase.GBMarshalHelper.ReadFakeZipCached(FileNo, (int)fakezip);

			if (isFirst)
			{
				_allPossibleRegions = new Set<string>[fakeZip.Regions.Length];
				_allPossibleSubregions = new Set<string>[fakeZip.Subregions.Length];

				for (int i = 0; i < fakeZip.Regions.Length; i++)
				{
					_allPossibleRegions[i] = new Set<string>();
				}

				for (int i = 0; i < fakeZip.Subregions.Length; i++)
				{
					_allPossibleSubregions[i] = new Set<string>();
				}
			}

			// Regions are disambiguated by distance. In order to take a lot of the calculation load away from our server,
			// and as we know that we can't disambiguate when we expand our search results and the regions are ambiguous,
			// just disambiguate the fakezips that the streets are a part of already.
			if (hasRegionDisambiguator)
			{
				if (isFirst)
				{
					regionGraph = new Zennetia.GeoBase.Geocoding.RegionGraph(fakeZip.Subregions.Length, fakeZip.Regions.Length, Country, 0);
				}

				regionGraph.AddRegionPath(fakeZip.Subregions, fakeZip.Regions, fakezip);
			}

			UpdateRegionsAndPostcodes(fakeZip);
			
			// A preferred zip always sets the regions and the postcode. Without a disambiguator,
			// the first zip seen sets the regions when none exist yet.
			if (_preferredFakeZipsForSearchedNumber.Contains(fakezip) || (!hasRegionDisambiguator && _regions == null))
			{
				_regions = fakeZip.Regions;
				_subregions = fakeZip.Subregions;
				if (_preferredFakeZipsForSearchedNumber.Contains(fakezip))
				{
					_preferredPostcode = fakeZip.Postcode;
				}
			}
		}

		/// <summary>
		/// Adds every zip's value at each level to the absolute sets, but overwrites the target
		/// regions only with the values of the best fake zip.
		/// </summary>
		internal override void FixAmbiguousRegions(uint fakeZip, string[] fakeZipRegions, ref string[] targetRegions, 
		                                           ref Set<string>[] targetAbsoluteRegions)
		{
			uint bestFakeZip = GetBestFakeZip();
			
			for (int i = 0; i < targetRegions.Length; i++)
			{
				targetAbsoluteRegions[i].Add(fakeZipRegions[i]);

				if (fakeZipRegions[i] != targetRegions[i] && fakeZip == bestFakeZip)
				{
					targetRegions[i] = fakeZipRegions[i];
				}
			}
		}
		
        /// <summary>
        /// Returns FakeZips when there are no region matches, the single match's fake zips when
        /// there is one, and otherwise the union of all matches tied with the current one.
        /// </summary>
        internal override Set<uint> GetBestFakeZipsForRegions()
		{
			if(HasNoRegionMatches())
			{
				return FakeZips;
			}

			if (_allRegionMatches.Count == 1)
			{
				return _regionMatches.FakezipsMatched;
			}

			return GetBestFakeZipsForRegionsWithMultipleRegionMatches();
		}

		private bool HasNoRegionMatches()
		{
			return _regionMatches == null || _regionMatches.FakezipsMatched == null ||
				  _regionMatches.FakezipsMatched.Count == 0 || _allRegionMatches.Count == 0;
		}

		/// <summary>
		/// Tied means equal cost and equal postcode match type to the current matches. For example,
		/// if two stored matches tie, with zips {1} and {2}, and the current one has {1}, the
		/// result is {1, 2}. With fewer than two tied, the current zips are returned as they are.
		/// </summary>
		private Set<uint> GetBestFakeZipsForRegionsWithMultipleRegionMatches()
		{
			double lowestCost = _regionMatches.Cost;
			Zennetia.GeoBase.Geocoding.PostCodeMatchType bestPostCodeMatch = _regionMatches.PostCodeMatch;
            Zennetia.GeoBase.Geocoding.RegionMatchInformation[] bestMatches = ArrayUtils.FindAll(_allRegionMatches,
			                                                        match => match.Cost == lowestCost && match.PostCodeMatch == bestPostCodeMatch);
			
			if (bestMatches.Length <= 1)
			{
				return _regionMatches.FakezipsMatched;
			}
			
			Set<uint> result = new Set<uint>(_regionMatches.FakezipsMatched);
			
			foreach (var match in bestMatches)
			{
				result.AddRange(match.FakezipsMatched);
			}
			
			return result;
		}

		/// <summary>
		/// Only while no preferred zip exists, the regions follow GetBestFakeZip, because the
		/// street order it reads may have changed.
		/// </summary>
		internal override void UpdateRegionsForReorderedStreets()
		{
			if (_preferredFakeZipsForSearchedNumber.Count == 0)
			{
				// Update the regions to reflect the changing preferred fakezip
				uint bestFakezip = GetBestFakeZip();
                Zennetia.GeoBase.GBMarshalHelper.FakeZipInfo fakezip = Zennetia.GeoBase.GBMarshalHelper.ReadFakeZipCached(FileNo, (int)bestFakezip);
				
				_regions = fakezip.Regions;
				_subregions = fakezip.Subregions;
			}
		}
		
		/// <summary>
		/// The postcode becomes the preferred one when this zip is the zip that holds the searched
		/// number.
		/// </summary>
		internal override void InitializeFakeZipPostcode(uint fakezip, string postcode)
		{
			base.InitializeFakeZipPostcode(fakezip, postcode);
			uint bestFakeZip = TryGetPreferredFakeZipForSearchedNumber();
			if (fakezip == bestFakeZip)
			{
				_preferredPostcode = postcode;
			}
		}
		
		/// <summary>
		/// The order of choice is: the zip holding the searched number; then, for cross streets,
		/// the most counted matched zip; then the first street's left zip if it is matched, or its
		/// right zip otherwise; then the most counted zip overall; then the first left zip. It
		/// returns 0 when there are no streets.
		/// </summary>
		private uint GetBestFakeZip()
		{
			uint preferredFakeZip = TryGetPreferredFakeZipForSearchedNumber();
			if (preferredFakeZip != 0)
			{
				return preferredFakeZip;
			}
			
			if (StreetList != null && StreetList.Count > 0)
			{
				if (_regionMatches != null && _regionMatches.FakezipsMatched != null && _regionMatches.FakezipsMatched.Count > 0)
				{
					if (_crossStreetDetails != null && BestFakeZipCounts.Count > 0)
					{
						preferredFakeZip = GetBestFakeZipFromCounts(_regionMatches.FakezipsMatched);
						if (preferredFakeZip != 0)
						{
							return preferredFakeZip;
						}
					}
					
					if (!_regionMatches.FakezipsMatched.Contains(StreetList[0].LeftZip))
					{
						return StreetList[0].RightZip;
					}

					return StreetList[0].LeftZip;
				}
				
				if (_crossStreetDetails != null && BestFakeZipCounts.Count > 0)
				{
					return GetBestFakeZipFromCounts();
				}
				
				return StreetList[0].LeftZip;
			}

			return 0;
		}

		/// <summary>
		/// The strict greater-than test keeps the first maximum in dictionary order. It returns 0
		/// when no candidate has been counted.
		/// </summary>
		private uint GetBestFakeZipFromCounts(Set<uint> fakeZipCandidates = null)
		{
			int maxCount = 0;
			uint bestFakeZip = 0;
			foreach (uint fakeZip in BestFakeZipCounts.Keys)
			{
				if (fakeZipCandidates == null || fakeZipCandidates.Contains(fakeZip))
				{
					if (BestFakeZipCounts[fakeZip] > maxCount)
					{
						maxCount = BestFakeZipCounts[fakeZip];
						bestFakeZip = fakeZip;
					}
				}
			}
			
			return bestFakeZip;
		}

		private void IncrementCount(Dictionary<uint, int> counts, uint key)
		{
			if (_crossStreetDetails == null)
			{
				return;
			}

			if (counts.ContainsKey(key))
			{
				counts[key]++;
				return;
			}

			counts[key] = 1;
		}
		
		/// <summary>
		/// Adds the other counts into this result's counts. When this changes the most counted zip,
		/// the regions and subregions are cleared so that they no longer reflect the old winner.
		/// </summary>
		private void MergeCounts(Dictionary<uint, int> other)
		{
			if (_crossStreetDetails == null)
			{
				return;
			}

			Dictionary<uint, int> current = BestFakeZipCounts;
			uint oldBestFakeZip = GetBestFakeZipFromCounts();
			
			foreach (uint fakeZip in other.Keys)
			{
				if (current.ContainsKey(fakeZip))
				{
					current[fakeZip] += other[fakeZip];
				}
				else
				{
					current[fakeZip] = other[fakeZip];
				}
			}

			uint newBestFakeZip = GetBestFakeZipFromCounts();
			if (oldBestFakeZip != newBestFakeZip)
			{
				_regions = null;
				_subregions = null;
			}
		}
		
		/// <summary>
		/// Called only for its side effect of filling _preferredFakeZipsForSearchedNumber.
		/// </summary>
		private void LoadPreferredFakeZipForSearchedNumber()
		{
			TryGetPreferredFakeZipForSearchedNumber();
		}
		
		/// <summary>
		/// Every offset whose side holds the number adds its zip to the preferred set. The zip from
		/// the last such offset is returned. It returns 0 when the number is not above 0 or no side
		/// holds it.
		/// </summary>
		private uint TryGetPreferredFakeZipForSearchedNumber()
		{
			uint bestOffset = 0;
			
			if (SearchedNumber > 0)
			{
				foreach(uint offset in Offsets)
				{
					uint offsetFakeZip = GetPreferredFakeZipForSearchedNumberWithOffset(offset);
					if (offsetFakeZip != 0)
					{
						bestOffset = offsetFakeZip;
						_preferredFakeZipsForSearchedNumber.Add(offsetFakeZip);
					}
				}
			}
			
			return bestOffset;
		}
		
		private uint GetPreferredFakeZipForSearchedNumberWithOffset(uint offset)
		{
			FeatureInfo fi = new FeatureInfo
				                 {
				                 	file = FileNo,
				                 	offset = offset
				                 };
			// The searched number is cast to uint. Callers reach this only with a number of 0 or
			// more.
			SideValue value = (SideValue)GeoCoderInterop.GetSideOfStreetForNumber(fi, (uint)SearchedNumber);
			
			if (value != SideValue.None)
			{
				Street street = GBMarshalHelper.QueryStreet(fi);
				if (value == SideValue.Left)
				{
					return street.LeftZip;
				}
				else if (value == SideValue.Right)
				{
					return street.RightZip;
				}
			}
			return 0;
		}

		/// <summary>
		/// The best region zips plus every preferred zip for the searched number.
		/// </summary>
		internal override Set<uint> GetBestFakeZips()
		{
            var result = new Set<uint>(GetBestFakeZipsForRegions());
			result.AddRange(_preferredFakeZipsForSearchedNumber);
			
			return result;
		}

		/// <summary>
		/// SearchedSubStreetInfo must be non-null here.
		/// </summary>
		internal LatLon LocationForStreetNumber()
		{
			return LocationForStreetNumber(SearchedSubStreetInfo);
		}
		
		private LatLon LocationForStreetNumber(SubStreetInfo info)
		{
			return LocationForStreetNumber(info.ProcessedStreetNumberAsInt, info.ProcessedStreetNumber);
		}

		internal LatLon LocationForStreetNumber(int number, string streetNumberFull)
		{
		    LatLon d;
			return LocationForStreetNumber(number, ref streetNumberFull, out d);
		}
		
		/// <summary>
		/// A cache hit needs the same number and an unchanged offset count. On a miss, the first
		/// offset whose display location is valid wins. streetNumberFull is replaced by the matched
		/// text in both cases. _cachedStreetNumber is set before the loop so that
		/// LocationForStreetNumberAtOffset records link indexes for this number while the loop
		/// runs.
		/// </summary>
		internal LatLon LocationForStreetNumber(int number, ref string streetNumberFull, out LatLon intersectionLocation)
		{
			if (number == _cachedStreetNumber && Offsets.Count == _cachedStreetNumberOffsetCount)
			{
				intersectionLocation = _cachedStreetNumberIntersectionLocation;
				streetNumberFull = _cachedStreetNumberMatched;
				return _cachedStreetNumberLocation;
			}

			LatLon result = LatLon.Empty;
			intersectionLocation = LatLon.Empty;
			lock(this)
			{
				_cachedStreetNumber = number;
				string matchedStreetNumber = null;

				FeatureInfo fi = new FeatureInfo {file = FileNo};
				
				foreach (uint offset in Offsets)
				{
					fi.offset = offset;
					StreetNumberLocation searched = LocationForStreetNumberAtOffset(fi, number, streetNumberFull, out matchedStreetNumber);
					if (searched.Display.IsValid)
					{
						result = searched.Display;
						intersectionLocation = searched.Intersection;
						break;
					}
				}
				
				streetNumberFull = matchedStreetNumber;
				_cachedStreetNumberLocation = result;
				_cachedStreetNumberIntersectionLocation = intersectionLocation;
				_cachedStreetNumberMatched = matchedStreetNumber;
				_cachedStreetNumberOffsetCount = Offsets.Count;
				// Holds the last offset tried, which is the matching offset when a match was
				// found.
				_cachedFeatureInfoForStreetNumber = fi;
			}
			
			return result;
		}
		
        private StreetNumberLocation LocationForStreetNumberAtOffset(int number, string streetNumberFull, uint offset, out string matchedStreetNumber)
		{
			FeatureInfo fi = new FeatureInfo
			{
				file = FileNo,
				offset = offset
			};

            return LocationForStreetNumberAtOffset(fi, number, streetNumberFull, out matchedStreetNumber);
		}
		
		/// <summary>
		/// Refreshes the number cache when it is stale, then uses the cached link. A number of 0 or
		/// less, or no cached link, falls back to GetLinkForLocation.
		/// </summary>
		internal StreetLink LinkForStreetNumber(int number, string streetNumberFull)
		{
			if (number > 0)
			{
				if (number != _cachedStreetNumber || Offsets.Count != _cachedStreetNumberOffsetCount)
				{
					LocationForStreetNumber(number, streetNumberFull);
				}
				
				if (_cachedLinkIndexForStreetNumber >= 0)
				{
					return LocalStreetLink.GetStreetLink(_cachedFeatureInfoForStreetNumber, (uint)_cachedLinkIndexForStreetNumber);
				}
			}

			return GetLinkForLocation();
		}

		/// <summary>
		/// Stores the link index only when asked for the number currently being cached, so lookups
		/// for other numbers leave the cache alone.
		/// </summary>
		internal override StreetNumberLocation LocationForStreetNumberAtOffset(FeatureInfo fi, int number, string streetNumberFull, out string matchedStreetNumber)
		{
			int cachedLinkIndex;
            StreetNumberLocation result = GBMarshalHelper.GetPointAlongLinkFromNumber(fi, number, streetNumberFull, out matchedStreetNumber, out cachedLinkIndex);

			if (number == _cachedStreetNumber)
			{
				_cachedLinkIndexForStreetNumber = cachedLinkIndex;
			}

			return result;
		}
		
		internal void UpdateSearchText(string[] searchedNames, bool needsNormalization)
		{
			SetSearchedNames(searchedNames, needsNormalization);
			ReloadNames();
		}

		/// <summary>
		/// Stays empty until regions have been chosen.
		/// </summary>
		public override string ToString()
		{
			if (_regions == null)
			{
				return String.Empty;
			}

			return base.ToString();
		}

		/// <summary>
		/// Searches the R-tree around the new intersection. If a nearby result already holds the
		/// same two offsets in reverse order, the pair is treated as one road: that location is
		/// removed and the new one is rejected. Otherwise the new item joins the first nearby item
		/// whose names overlap on both streets, or gets a new id. The item is inserted in both
		/// cases.
		/// </summary>
		private int GetCrossStreetId(Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate crossStreetCandidate, Set<string> matchedNames1, Set<string> matchedNames2, out bool shouldReject)
		{
			if (_crossStreetLocations == null)
			{
				_crossStreetLocations = new RTree();
			}

			CrossStreetRTreeItem item = new CrossStreetRTreeItem(crossStreetCandidate.Locations, matchedNames1, matchedNames2);
			var query = _crossStreetLocations.Query(item.QueryBox);
			bool merged = false;
			shouldReject = false;
			
			foreach (var node in query)
			{
				CrossStreetRTreeItem childItem = node as CrossStreetRTreeItem;
				string childKey = GetCrossStreetKey(childItem.Id);
				// Null when no result has been stored under that id.
				ACGCStreetData childData = _individualStreets.ContainsKey(childKey) ? _individualStreets[childKey] as ACGCStreetData : null;
				
				// If we have the same cross streets inverted,
				// we are matching on a single road based on
				// which node we are nearest to.
				
				Zennetia.GeoBase.Geocoding.CrossStreetDetails.CrossStreetCandidate matchingLocation = null;
				if (childData != null)
				{
					matchingLocation = childData.CrossStreetDetails.FindLocation(
						otherLoc => otherLoc.Offset1 == crossStreetCandidate.Offset2 && otherLoc.Offset2 == crossStreetCandidate.Offset1);
				}
				
				if (matchingLocation != null)
				{
					// We are matching on a single road.
					// Reject this.
					childData.CrossStreetDetails.RemoveLocation(matchingLocation);
					shouldReject = true;
					return 0;
				}
				
				if (item.TryMergeInto(childItem))
				{
					merged = true;
					break;
				}
			}
			
			if (!merged)
			{
				item.Id = __crossStreetIdCounter++;
			}
			
			_crossStreetLocations.Insert(item);

			return item.Id;
		}
		
		/// <summary>
		/// Items that merge share one identifier object, so every item already merged into it sees
		/// its id and any later narrowing of its names.
		/// </summary>
		private class CrossStreetRTreeItem : IRTreeItem
		{
			/// <summary>
			/// The bounding box is inflated by these distances when the tree is queried; ramp
			/// intersections use the larger one.
			/// </summary>
			private static readonly Distance IntersectionCollationSize = new Distance(200, DistanceUnit.METERS);
			private static readonly Distance HighwayIntersectionCollationSize = new Distance(1200, DistanceUnit.METERS);

			public class CrossStreetIdentifier
			{
				public int Id;
				public Set<string> Street1Names;
				public Set<string> Street2Names;
			}
			
			public List<Zennetia.GeoBase.Geocoding.IntersectionPoint> Locations;

			private BoundingBox _boundingBox;
			private RTreeRect _treeRect;
			private CrossStreetIdentifier _sharedIdentifier = new CrossStreetIdentifier();
			private bool _isHighwayCrossStreet;
			
			public CrossStreetRTreeItem(List<Zennetia.GeoBase.Geocoding.IntersectionPoint> locations, Set<string> names1, Set<string> names2)
			{
				Locations = locations;
				_boundingBox = new BoundingBox(locations.ConvertAll(location => location.Location).ToArray());
				_isHighwayCrossStreet = ArrayUtils.Any(locations, location => location.IsRampIntersection);
				_treeRect = new RTreeRect(_boundingBox);
				_sharedIdentifier.Street1Names = names1;
				_sharedIdentifier.Street2Names = names2;
			}
			
			public int Id
			{
				get { return _sharedIdentifier.Id; }
				set { _sharedIdentifier.Id = value; }
			}

			public RTreeRect BoundingBox
			{
				get { return _treeRect; }
			}
			
			/// <summary>
			/// Inflates a copy, so the rectangle stored in the tree keeps the bounds of the
			/// intersection points themselves.
			/// </summary>
			public RTreeRect QueryBox
			{
				get
				{
					BoundingBox bb = new BoundingBox(_boundingBox);
					if (_isHighwayCrossStreet)
					{
						bb.Inflate(HighwayIntersectionCollationSize);
					}
					else
					{
						bb.Inflate(IntersectionCollationSize);
					}
					return new RTreeRect(bb);
				}
			}
			
			/// <summary>
			/// Both street name sets must overlap. For example, {"a", "b"} against {"a"} narrows to
			/// {"a"}. The narrowing is written into the other item's identifier, which this item
			/// then adopts, dropping its own id.
			/// </summary>
			public bool TryMergeInto(CrossStreetRTreeItem other)
			{
				Set<string> matchingNames1 = _sharedIdentifier.Street1Names.IntersectionWith(other._sharedIdentifier.Street1Names);
				Set<string> matchingNames2 = _sharedIdentifier.Street2Names.IntersectionWith(other._sharedIdentifier.Street2Names);
				
				if (matchingNames1.Count == 0 || matchingNames2.Count == 0)
				{
					return false;
				}
				
				other._sharedIdentifier.Street1Names = matchingNames1;
				other._sharedIdentifier.Street2Names = matchingNames2;
				_sharedIdentifier = other._sharedIdentifier;
				
				return true;
			}
		}
	}
}
