/*
 * Base type for location search sources. Each source reports the result types it handles, whether
 * it applies to given args, a priority and a name, and creates a search operation for the args. By
 * default a source applies to every search and ignores no result types.
 */
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
	public abstract class LocationSearchSource
	{
		public abstract LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args);
		public abstract LocationSearch.ResultType HandledResultTypes { get; }

		public virtual bool IsApplicableToSearch(LocationSearchBaseArgs args)
		{
			return true;
		}
		
		public virtual LocationSearch.ResultType GetIgnoredTypesForApplicableSearches(LocationSearchBaseArgs args)
		{
			return LocationSearch.ResultType.None;
		}

		public virtual LocationSearch.ResultType GetIgnoredTypesForMatchingSearches(LocationSearchBaseArgs args)
		{
			return LocationSearch.ResultType.None;
		}

		public abstract int PriorityForSearch(LocationSearchBaseArgs args);

		public abstract string Name { get; }

		public virtual CustomArg[] GetCustomSearchArgs()
		{
			return new CustomArg[]{};
		}

		public virtual bool SearchesRemotely
		{
			get { return false; }
		}

		public virtual string GroupName
		{
			get { return null; }
		}

		/// <summary>
		/// Sources that share a GroupName share custom argument keys; without a group, Name is the
		/// prefix used by CloneForSource.
		/// </summary>
		internal string ArgPrefix
		{
			get { return GroupName ?? Name; }
		}

		/// <summary>
		/// Default priorities rise from 50 for geocoding, through POI and relative POI, to 90 for
		/// reverse geocoding, with 100 as the maximum.
		/// </summary>
		public const int PriorityToStartRemoteSources = 80;

		public const int MaximumPriority = 100;
		public const int DefaultGeocodingPriority = 50;
		public const int DefaultPoiPriority = 60;
		public const int DefaultRelativePoiPriority = 70;
		public const int DefaultReverseGeocodingPriority = 90;
	}
	
}
