/*
 * Holds the match state for one autocomplete candidate. The IsPrefix flag falls back to a value
 * derived from the query index until something assigns it explicitly.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;

namespace Zennetia.GeoBase.Geocoding
{
    internal class AutocompleteCandidate
    {
        public uint Offset;
        public AddressQueryGraph.Index IndexToEndOfPrimaryQuery;
        public uint QueryLocationKey;
        public string PrimaryQueryMatched;
        public SubStreetInfo SubStreetInfoMatched;
        public List<MatchError> PrimaryQueryMatchErrors;
        public ushort RegionLevelMask;
        public CrossStreetDetails CrossStreetDetails;

        private bool _isPrefix;
        private bool _isPrefixSet;

        public bool IsPrefix
        {
            // Once the setter has run, the stored value wins even if IndexToEndOfPrimaryQuery
            // changes later. Before that, each read re-evaluates IsEndOfQuery.
            get { return _isPrefixSet ? _isPrefix : IndexToEndOfPrimaryQuery.IsEndOfQuery; }
            set
            {
                _isPrefix = value;
                _isPrefixSet = true;
            }
        }

        // Whether to load substitution data when validating this candidate.
        public bool AllowLazyLoadingSubstitutesForValidation = true;
    }
}
