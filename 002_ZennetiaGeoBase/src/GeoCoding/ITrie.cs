/*
 * Contract for a string-keyed trie holding class-typed values, queried by edit distance rather
 * than exact lookup.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
    interface ITrie<T> where T : class
    {
        void
        Insert(string key, T value);
        
        /// <summary>
        /// With default arguments Find puts no limit on distance, since maxDistance is
        /// int.MaxValue, and both prefix-matching flags are on.
        /// </summary>
        List<TrieSearchResult<T>>
        Find(string               key,
             int                  maxDistance    = int.MaxValue,
             MathUtil.EditDistanceOptions         options = MathUtil.EditDistanceOptions.BonusStartsMatch,
             MathUtil.IncrementalEditDistanceOptions incrementOptions =
                MathUtil.IncrementalEditDistanceOptions.Levenshtein,
             bool                matchTrieKeyPrefix   = true,
             bool                matchSearchKeyPrefix = true);
    }
}
