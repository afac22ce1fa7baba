/*
 * Holds the search settings shared by all location search argument types. Defaults are set in the
 * parameterless constructor, and subclasses use the copy constructor. CloneForSource makes
 * per-source copies whose CustomArgs hold only that source's prefixed entries, with the prefix
 * removed.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding {
    [JSONSerializable]
	public abstract class LocationSearchBaseArgs : ISearchArgs
    {
        /// <summary>
        /// Set on per-source clones to the args they were made from; cloning always starts from
        /// this root.
        /// </summary>
        internal LocationSearchBaseArgs ParentArgs;
        internal int SearchID;

        [Serialize, OptionalMember]
        public LocationSearch.QueryForm QueryForm { get; set; }
        [Serialize, OptionalMember]
        public LocationSearch.SearchDepth SearchDepth { get; set; }
        [Serialize, OptionalMember]
        public LocationSearch.ResultType ResultTypes { get; set; }
       
        [Serialize, OptionalMember]
		public PoiType[] PoiTypes { get; set; }
        [Serialize, OptionalMember]
		public Country[] Countries { get; set; }
        [Serialize, OptionalMember]
        public LatLon LocationHint { get; set; }
        [Serialize, OptionalMember]
        public TimeSpan Timeout { get; set; }
        [Serialize, OptionalMember]
        public int ResultsLimit { get; set; }

        /// <summary>
        /// This dictionary should be used when adding sources that use custom search arguments.
        /// Without altering any base behaviour, or distributing code changes to multiple applications, 
        /// this dictionary can be used to extend search behaviour.
        /// </summary>
        [Serialize, OptionalMember]
        public Dictionary<string, object> CustomArgs { get; set; }

		public LocationSearchBaseArgs()
		{
			QueryForm = LocationSearch.QueryForm.Prefix;
			SearchDepth = LocationSearch.SearchDepth.Medium;
            ResultTypes = LocationSearch.ResultType.All;
			LocationHint = LatLon.Empty;
			Timeout = TimeSpan.Zero;
			ResultsLimit = 5;
			PoiTypes = new PoiType[0];
			Countries = new Country[0];
			CustomArgs = new Dictionary<string, object>();
		}
		/// <summary>
		/// Shallow copy: the arrays and the CustomArgs dictionary are shared with other, not
		/// duplicated.
		/// </summary>
		public LocationSearchBaseArgs(LocationSearchBaseArgs other)
		{
			QueryForm = other.QueryForm;
			SearchDepth = other.SearchDepth;
            ResultTypes = other.ResultTypes;
			PoiTypes = other.PoiTypes;
			Countries = other.Countries;
			LocationHint = other.LocationHint;
			Timeout = other.Timeout;
			ResultsLimit = other.ResultsLimit;
			CustomArgs = other.CustomArgs;
			ParentArgs = other.ParentArgs;
			SearchID = other.SearchID;
		}

        /// <summary>
        /// Clones from ParentArgs when it is set, so a clone of a clone still filters the root's
        /// full CustomArgs and ParentArgs never goes deeper than one level. MemberwiseClone shares
        /// arrays with the root, and with a null source the clone also shares the root's
        /// dictionary.
        /// </summary>
        internal LocationSearchBaseArgs CloneForSource(LocationSearchSource source)
        {
            var originalArgs = ParentArgs ?? this;
            var clone = (LocationSearchBaseArgs)originalArgs.MemberwiseClone();

            if (source != null)
            {
                clone.ParentArgs = originalArgs;
                clone.CustomArgs = new Dictionary<string, object>();

                if (source != null)
                {
                    // Copies only keys that start with the source's ArgPrefix (ordinal,
                    // case-sensitive) and removes the prefix: with prefix "Maps", key "MapsRadius"
                    // becomes "Radius" and "OtherRadius" is dropped.
                    foreach (var key in originalArgs.CustomArgs.Keys)
                    {
                        var prefix = source.ArgPrefix;
                        if (key.StartsWith(prefix, StringComparison.Ordinal))
                        {
                            var argKey = key.Substring(prefix.Length);
                            clone.CustomArgs[argKey] = originalArgs.CustomArgs[key];
                        }
                    }
                }
            }

            return clone;
        }
	}
}
