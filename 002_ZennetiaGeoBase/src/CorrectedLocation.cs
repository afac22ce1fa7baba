/*
 * Moves a rough coordinate onto the correct side of a street, given either a full address or a
 * street number and name. Each internal constructor parses and validates its input, then finds
 * streets around the point, reverse geocodes the point for its country, and picks the street whose
 * normalized name is closest by edit distance, preferring the nearer street on ties. The native
 * layer then computes the corrected location and intersection for that street, and the result is
 * graded into a confidence level. When a step reports failure, the points stay empty, confidence
 * stays None, and the step's message ends up in FailureReason.
 */
using System;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
	using Internal;
	/// <summary>
	/// Gets a <see cref="LatLon"/> for a given <see cref="LatLon"/> location with its corresponding address or street and street number,
	/// ensuring that it falls on the correct side of the street.
	/// </summary>
	[JSONSerializable]
	public class CorrectedLocation
	{
		#region Constants
		/// <summary>
		/// Distance by which the search box around the tentative location is inflated; it is
		/// converted to degrees before use.
		/// </summary>
		private const double CandidateSearchAreaInMeters = 200.0;

		/// <summary>
		/// A near match allows at most 3 edits and at most 20% of the input name's length; a vague
		/// match allows at most 5 edits and at most 50% of the length, rounded up.
		/// </summary>
		private const int MaxEditDistanceForNearMatch = 3;
		private const int MaxEditDistanceForVagueMatch = 5;
		private const double MaxEditDistancePercentageForNearMatch = 0.2;
		private const double MaxEditDistancePercentageForVagueMatch = 0.5;

		/// <summary>
		/// zero value edit distance means a name matches exactly.
		/// </summary>
		private const int ExactNameMatch = 0;
		#region Failure Messages
		private const string NullAddress = "Parameter \"address\" must not be null.";
		private const string EmptyAddress = "Parameter \"address\" must not be empty.";
		private const string NoValidStreetNumberInAddress = "Parameter \"address\" did not contain a valid street number.";
		private const string NoValidStreetNameInAddress = "Parameter \"address\" did not contain a valid street name.";

		private const string InvalidLocation = "Parameter \"location\" was not a valid LatLon.";

		private const string NullStreetNumber = "Parameter \"streetNumber\" must not be null.";
		private const string EmptyStreetNumber = "Parameter \"streetNumber\" must not be empty.";
		private const string StreetNumberNotAnInteger = "Provided street number is not an integer.";
		private const string StreetNumberNotGreaterThanZero = "Provided street number is not greater than zero.";

		private const string NullStreetName = "Parameter \"street\" must not be null.";
		private const string EmptyStreetName = "Parameter \"street\" must not be empty.";

		private const string NoStreetDataFound = "No street data found for specified location.";
		private const string NoMatchingStreetFound = "Failed to find a matching street for this location + address combination.";
		private const string SideOfStreetDataUnavailable = "Target street number was not found on the street matching the provided address.";
		private const string NoConfidenceInResult = "No confidence in the corrected location.";
		#endregion
		#endregion
		#region Properties
		/// <summary>
		/// The intersection on the corrected side of the street.
		/// </summary>
		[Serialize]
		public LatLon Intersection { get; set; }

		/// <summary>
		/// The location on the corrected side of the street.
		/// </summary>
		[Serialize]
		public LatLon Location { get; set; }

		/// <summary>
		/// The confidence with which the corrected location matches the input data.
		/// </summary>
		[Serialize]
		public ConfidenceLevel ConfidenceLevel { get; set; }

		/// <summary>
		/// The reason the street correction failed.
		/// </summary>
		[Serialize]
		public string FailureReason { get; set; }
		#endregion
		#region Private Constructor
		/// <summary>
		/// Puts every instance in the failed state first, with empty points, no confidence and no
		/// reason; the internal constructors overwrite only what succeeds.
		/// </summary>
		private CorrectedLocation ()
		{
			Intersection = LatLon.Empty;
			Location = LatLon.Empty;
			ConfidenceLevel = ConfidenceLevel.None;
			FailureReason = null;
		}
		#endregion
		#region Internal Constructor
		/// <summary>
		/// FailureReason is copied from the out value after parsing and, when parsing succeeded,
		/// after correction, so it is null only when both succeeded.
		/// </summary>
		internal CorrectedLocation (LatLon tentativeLocation, string address)
			: this ()
		{
			int streetNumberInt;
			string streetName;
			string failureReason;
			if (TryParseAddress (tentativeLocation, address, out streetNumberInt, out streetName, out failureReason))
			{
				SetCorrectedLocation (tentativeLocation, streetNumberInt, streetName, out failureReason);
			}
			FailureReason = failureReason;
		}
		/// <summary>
		/// Same flow as the address constructor, but the number and street arrive already
		/// separated.
		/// </summary>
		internal CorrectedLocation (LatLon tentativeLocation, string streetNumber, string street)
			: this ()
		{
			int streetNumberInt;
			string streetName;
			string failureReason;
			if (TryParseStreetAndNumber (tentativeLocation, streetNumber, street, out streetNumberInt, out streetName, out failureReason))
			{
				SetCorrectedLocation (tentativeLocation, streetNumberInt, streetName, out failureReason);
			}
			FailureReason = failureReason;
		}
		#endregion
		#region Private Members
		#region Methods
		#region Address/Street Parsing
		private bool TryParseAddress (LatLon tentativeLocation, string address, out int streetNumberInt, out string streetName, out string failureReason)
		{
			streetNumberInt = 0;
			streetName = string.Empty;
			failureReason = null;

			if (address == null)
			{
				failureReason = NullAddress;
				return false;
			}
			if (address == string.Empty)
			{
				failureReason = EmptyAddress;
				return false;
			}
			// The number must be followed by whitespace. Example: "12b Main St, Town" gives
			// streetDigits 12 and streetNumber 12b; removing 12b and trimming leaves "Main St,
			// Town", whose text before the comma becomes the name. The letter suffix is dropped.
			Match streetNumberMatch = __streetNumberRegex.Match (address);
			var streetNumberGroup = streetNumberMatch.Groups["streetNumber"];
			var streetNumber = streetNumberMatch.Groups["streetDigits"].Value;
			if (streetNumber == string.Empty)
			{
				failureReason = NoValidStreetNumberInAddress;
				return false;
			}
			var street = address.Remove (streetNumberGroup.Index, streetNumberGroup.Length).Trim ();
			if (street == string.Empty)
			{
				failureReason = NoValidStreetNameInAddress;
				return false;
			}
			return TryParseStreetAndNumber (tentativeLocation, streetNumber, street, out streetNumberInt, out streetName, out failureReason);
		}

		/// <summary>
		/// Checks run in a fixed order, starting with the location, so the first problem found is
		/// the one reported. The name is the text before the first comma, passed through
		/// StringUtil.Normalize, the same normalization later applied to candidate street names.
		/// </summary>
		private bool TryParseStreetAndNumber (LatLon tentativeLocation, string streetNumber, string street, out int streetNumberInt, out string streetName, out string failureReason)
		{
			streetNumberInt = 0;
			streetName = string.Empty;
			failureReason = null;

			#region Validate tentative location
			if (!tentativeLocation.IsValid)
			{
				failureReason = InvalidLocation;
				return false;
			}
			#endregion
			#region Validate street number
			if (streetNumber == null)
			{
				failureReason = NullStreetNumber;
				return false;
			}
			if (streetNumber == string.Empty)
			{
				failureReason = EmptyStreetNumber;
				return false;
			}
			// Int32.TryParse also fails on numbers too large for int, which are then reported as
			// not an integer.
			if (!Int32.TryParse (streetNumber, out streetNumberInt))
			{
				failureReason = StreetNumberNotAnInteger;
				return false;
			}
			if (streetNumberInt <= 0)
			{
				failureReason = StreetNumberNotGreaterThanZero;
				return false;
			}
			#endregion
			#region Validate street name
			if (street == null)
			{
				failureReason = NullStreetName;
				return false;
			}
			Match streetNameMatch = __streetNameRegex.Match (street);
			streetName = StringUtil.Normalize (streetNameMatch.Groups["streetName"].Value);
			if (streetName == string.Empty)
			{
				failureReason = EmptyStreetName;
				return false;
			}
			#endregion
			return true;
		}
		#endregion
		/// <summary>
		/// On failure the candidate keeps its defaults, so Location and Intersection become empty
		/// and confidence None.
		/// </summary>
		private void SetCorrectedLocation (LatLon tentativeLocation, int streetNumberInt, string streetName, out string failureReason)
		{
			var candidate = GetCorrectedLocationCandidate (tentativeLocation, streetNumberInt, streetName, out failureReason);

			Location = candidate.Location;
			Intersection = candidate.Intersection;
			ConfidenceLevel = candidate.ConfidenceLevel;
		}

		/// <summary>
		/// match is dereferenced only when failureReason is null, because GetMatchingCandidate
		/// returns null in every other case.
		/// </summary>
		private CorrectedLocationCandidate GetCorrectedLocationCandidate (LatLon tentativeLocation, int streetNumberInt, string streetName, out string failureReason)
		{
			var result = new CorrectedLocationCandidate ();

			var match = GetMatchingCandidate (tentativeLocation, streetNumberInt, streetName, out failureReason);
			if (failureReason == null)
			{
				LatLon location, intersection;
				CalculateCorrectedLocationCandidatePoints (tentativeLocation, streetNumberInt, match.Street.FeatureInfo, out location, out intersection, out failureReason);

				if (location.IsValid && intersection.IsValid && failureReason == null)
				{
					result.Location = location;
					result.Intersection = intersection;
					// The Intersection property must be set before GetConfidenceLevel runs,
					// because that method reads the property rather than the local value.
					Intersection = intersection;
					result.ConfidenceLevel = GetConfidenceLevel (tentativeLocation, streetNumberInt, streetName, match);
					// A result graded None is discarded even though a street was found: the points
					// are cleared and a failure reason is recorded.
					if (result.ConfidenceLevel == ConfidenceLevel.None)
					{
						result.Location = LatLon.Empty;
						result.Intersection = LatLon.Empty;
						failureReason = NoConfidenceInResult;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// No nearby streets, or a failed reverse geocode, both report NoStreetDataFound; the
		/// geocode is only tried when streets exist. Streets found with no acceptable name report
		/// NoMatchingStreetFound.
		/// </summary>
		private MatchingCandidate GetMatchingCandidate (LatLon tentativeLocation, int streetNumberInt, string streetName, out string failureReason)
		{
			MatchingCandidate matchingCandidate;
			Street[] candidates;
			Country searchCountry;
			if (StreetCandidatesExist (tentativeLocation, out candidates) && TryGetCountry (tentativeLocation, out searchCountry))
			{
				if (MatchingCandidateExists (candidates, tentativeLocation, streetNumberInt, streetName, searchCountry, out matchingCandidate))
				{
					failureReason = null;
					return matchingCandidate;
				}
				failureReason = NoMatchingStreetFound;
			}
			else
			{
				failureReason = NoStreetDataFound;
			}
			return null;
		}

		private bool StreetCandidatesExist (LatLon tentativeLocation, out Street[] candidates)
		{
			// The box starts at the single point and is grown by the search distance converted to
			// degrees.
			var searchArea = new BoundingBox (tentativeLocation);
			searchArea.Inflate (MathUtil.ConvertUnits (CandidateSearchAreaInMeters, DistanceUnit.METERS, DistanceUnit.DEGREES));
			candidates = LocalDataQuery.QueryStreets (searchArea.Rectangle, StreetType.ALL, new Zennetia.GeoBase.Concurrency.CancellationToken ());
			return candidates.Length > 0;
		}

		private bool TryGetCountry (LatLon tentativeLocation, out Country searchCountry)
		{
			searchCountry = Country.Unknown;
			// A null reverse-geocode result counts as missing data. The country decides which
			// repositories and detectors are used for fuzzy name matching.
			var foundAddress = GeoCoder.ReverseGeoCode (tentativeLocation);
			if (foundAddress != null)
			{
				searchCountry = foundAddress.Country;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Streets without names are skipped, and a street is considered only if one of its names
		/// gets a finite edit distance. The smallest distance wins, and equal distances go to the
		/// street nearer the tentative location by the native measure, which also yields the
		/// closest link id compared in GetConfidenceLevel. Because the starting candidate holds
		/// int.MaxValue and long.MaxValue, the first acceptable street always replaces it.
		/// </summary>
		private bool MatchingCandidateExists (Street[] candidates, LatLon tentativeLocation, int streetNumberInt, string streetName, Country searchCountry, out MatchingCandidate matchingCandidate)
		{
			matchingCandidate = new MatchingCandidate ();

			foreach (var candidate in candidates)
			{
				if (candidate.Names.Length == 0)
					continue;

				var candidateNames = ArrayUtils.ConvertAll (candidate.Names, candidateName => StringUtil.Normalize (candidateName));
				var candidateEditDistance = GetMinEditDistanceForCandidate (streetName, searchCountry, candidateNames);

				if (candidateEditDistance < int.MaxValue)
				{
					long candidateDistanceToLocation;
					ulong currentClosestLinkId;
					GBInterop.GeoBase_ReverseGeoCoder_Utils_GetDistanceToStreet (candidate.FeatureInfo, tentativeLocation, out candidateDistanceToLocation, out currentClosestLinkId);

					if (candidateEditDistance < matchingCandidate.EditDistance || candidateEditDistance == matchingCandidate.EditDistance &&
						candidateDistanceToLocation < matchingCandidate.DistanceToCandidate)
					{
						matchingCandidate.Street = candidate;
						matchingCandidate.EditDistance = candidateEditDistance;
						matchingCandidate.ClosestLinkId = currentClosestLinkId;
						matchingCandidate.DistanceToCandidate = candidateDistanceToLocation;
					}
				}
			}

			return matchingCandidate.Street != null;
		}

		private int GetMinEditDistanceForCandidate (string streetName, Country streetSearchCountry, string[] candidateNames)
		{
			// A street scores the best value over all its names, so one matching alias is enough.
			return ArrayUtils.Min (candidateNames, candidateName => GetEditDistanceForCandidate (streetName, streetSearchCountry, candidateName));
		}

		/// <summary>
		/// An identical normalized name scores 0. Otherwise each repository for the country expands
		/// the candidate name into query variants, the variant with the fewest edits from the input
		/// is kept, and its distance is returned if the token check accepts it. An exact variant
		/// returns 0 at once, the first accepting repository wins, and int.MaxValue means none
		/// accepted.
		/// </summary>
		private int GetEditDistanceForCandidate (string streetName, Country streetSearchCountry, string candidateName)
		{
			if (streetName == candidateName)
			{
				return ExactNameMatch;
			}

			var localRepository = Repository.CurrentThreadRepository as LocalRepository;
			var repositories = localRepository.GetRepositoriesForCountry (streetSearchCountry);

			foreach (var repository in repositories)
			{
				var candidatePossibilities = GetCandidateNamePossibilities(repository, streetSearchCountry, candidateName);

				string closestPossibility = null;
				var closestPossibilityEditDistance = int.MaxValue;
				foreach (var candidatePossibility in candidatePossibilities)
				{
					var possibilityEditDistance = MathUtil.EditDistance (streetName, candidatePossibility);

					if (possibilityEditDistance < closestPossibilityEditDistance)
					{
						if (possibilityEditDistance == ExactNameMatch)
							return ExactNameMatch;

						closestPossibilityEditDistance = possibilityEditDistance;
						closestPossibility = candidatePossibility;
					}
				}
				if (StreetTokensMatchCandidateTokens (streetName, closestPossibility, closestPossibilityEditDistance))
					return closestPossibilityEditDistance;
			}

			return int.MaxValue;
		}

		/// <summary>
		/// Every combination from the type-before detector is expanded by the type-after detector,
		/// and the Query strings of all the results are returned.
		/// </summary>
		private string[] GetCandidateNamePossibilities (SimpleRepository repo, Country country, string candidateName)
		{
			var typeBeforeDetector = repo.GetTypeBeforeDetector (country);
			var typeAfterDetector = repo.GetTypeAfterDetector (country);
			
			var typeBeforePossibilities = typeBeforeDetector.GetAllQueryCombinations (candidateName);

			var typeAfterPossibilities = new Set <TypeAfterDetector.TypeAfterResult> ();
			foreach (var typeBeforeRes in typeBeforePossibilities)
			{
				typeAfterPossibilities.AddRange (typeAfterDetector.Expand (typeBeforeRes, true));
			}
			
			return ArrayUtils.ConvertAll <TypeAfterDetector.TypeAfterResult,string> (typeAfterPossibilities, possibility => possibility.Query);
		}

		/// <summary>
		/// Distances of 3 or fewer pass outright. Larger distances pass only when both names have
		/// the same number of space-separated words and each word is close: words of up to 3
		/// characters must match exactly, and longer ones allow length/4 edits, rounded down.
		/// Example: for "north harbour road" (5, 7 and 4 letters), each word allows 1 edit.
		/// </summary>
		private bool StreetTokensMatchCandidateTokens (string streetName, string closestCandidateName, int closestPossibilityEditDistance)
		{
			var streetNameTokens = streetName.Split (' ');
			var closestCandidateNameTokens = closestCandidateName.Split (' ');
			
			var numStreetNameTokens = streetNameTokens.Length;
			var numCandidateNameTokens = closestCandidateNameTokens.Length;

			if (closestPossibilityEditDistance > MaxEditDistanceForNearMatch)
			{
				if (numStreetNameTokens != numCandidateNameTokens)
				{
					return false;
				}
				for (var i = 0; i < numStreetNameTokens; ++i)
				{
					int maxSingleWordEditDistance;
					if (closestCandidateNameTokens[i].Length <= MaxEditDistanceForNearMatch)
					{
						maxSingleWordEditDistance = 0;
					}
					else
					{
						maxSingleWordEditDistance = closestCandidateNameTokens[i].Length / 4;
					}

					var singleWordEditDistance = MathUtil.EditDistance (streetNameTokens[i], closestCandidateNameTokens[i]);
					if (singleWordEditDistance > maxSingleWordEditDistance)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Combines name closeness with whether the link found for the street number near the
		/// corrected intersection is the same link that was closest to the tentative location. For
		/// a 10-character name: 0 edits and the same link gives High; up to 2 edits (20% of 10) and
		/// the same link gives Medium; otherwise up to 5 edits (ceil of 50% of 10) gives Low; more
		/// gives None.
		/// </summary>
		private ConfidenceLevel GetConfidenceLevel (LatLon tentativeLocation, int streetNumber, string streetName, MatchingCandidate matchingCandidate)
		{
			long closestIntersectionLocationDelta;
			ulong closestIntersectionLinkId;

			// The cast to uint relies on parsing having already rejected street numbers of zero or
			// below.
			GBInterop.GeoBaseGetDistanceToLinkWithNumber (matchingCandidate.Street.FeatureInfo, Intersection, (uint)streetNumber, out closestIntersectionLocationDelta, out closestIntersectionLinkId);
			
			var highConfidence = matchingCandidate.EditDistance == ExactNameMatch;
			var mediumConfidence = matchingCandidate.EditDistance <= MaxEditDistanceForNearMatch && matchingCandidate.EditDistance <= streetName.Length * MaxEditDistancePercentageForNearMatch;
			var lowConfidence = matchingCandidate.EditDistance <= MaxEditDistanceForVagueMatch && matchingCandidate.EditDistance <= Math.Ceiling (streetName.Length * MaxEditDistancePercentageForVagueMatch);
			var closestInLinkOnRightSide = matchingCandidate.ClosestLinkId == closestIntersectionLinkId;
			
			if (highConfidence && closestInLinkOnRightSide)
				return ConfidenceLevel.High;
			if (mediumConfidence && closestInLinkOnRightSide)
				return ConfidenceLevel.Medium;
			if (mediumConfidence || lowConfidence)
				return ConfidenceLevel.Low;
			return ConfidenceLevel.None;
		}

		/// <summary>
		/// Any nonzero status from the native call is reported as missing side-of-street data.
		/// </summary>
		private void CalculateCorrectedLocationCandidatePoints (LatLon tentativeLocation, int streetNumberInt, FeatureInfo featureInfo, out LatLon location, out LatLon intersection, out string failureReason)
		{
			location = LatLon.Empty;
			intersection = LatLon.Empty;
			failureReason = null;

			var status = GBInterop.GeoBaseGetCorrectedLocationPoints (featureInfo, tentativeLocation, streetNumberInt, out location, out intersection);

			if (status != 0)
			{
				failureReason = SideOfStreetDataUnavailable;
				return;
			}
		}
		#endregion
		#region Constants
		/// <summary>
		/// The number must be at the start, may carry a letter suffix matched case-insensitively,
		/// and must be followed by whitespace. The suffix belongs to streetNumber, which is removed
		/// from the address, but not to streetDigits, which is parsed as the number.
		/// </summary>
		private static readonly Regex __streetNumberRegex = new Regex (@"^\s*(?:(?<streetNumber>\s*(?<streetDigits>[0-9]+)[a-z]*)\s)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Captures everything up to the first comma, after any leading whitespace.
		/// </summary>
		private static readonly Regex __streetNameRegex = new Regex (@"^\s*(?<streetName>[^,]*)", RegexOptions.Compiled);
		#endregion

		/// <summary>
		/// Starts empty with no confidence, so any early return produces a failed result.
		/// </summary>
		private class CorrectedLocationCandidate
		{
			public LatLon Location { get; set; }
			public LatLon Intersection { get; set; }
			public ConfidenceLevel ConfidenceLevel { get; set; }
			public CorrectedLocationCandidate ()
			{
				Location = LatLon.Empty;
				Intersection = LatLon.Empty;
				ConfidenceLevel = ConfidenceLevel.None;
			}
		}
		/// <summary>
		/// Best street so far, with its edit distance, closest link id and distance to the
		/// tentative location; the maximal defaults make the first acceptable street win.
		/// </summary>
		private class MatchingCandidate
		{
			public Street Street { get; set; }
			public int EditDistance { get; set; }
			public ulong ClosestLinkId { get; set; }
			public long DistanceToCandidate { get; set; }
			public MatchingCandidate ()
			{
				Street = null;
				EditDistance = int.MaxValue;
				ClosestLinkId = 0UL;
				DistanceToCandidate = long.MaxValue;
			}
		}
		#endregion
	}
}
