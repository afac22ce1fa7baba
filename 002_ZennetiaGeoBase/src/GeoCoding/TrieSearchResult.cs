/*
 * Holds one trie lookup result together with its edit distance, prefix distance, matched key and
 * range of matched lengths. It compares and hashes by all six fields and prints them as one line.
 */
using System;

namespace Zennetia.GeoBase.Geocoding
{  
    class TrieSearchResult<T> where T: class
    {
        public T Result;
        public int EditDistance;
        public int TriePrefixDistance;
        public string MatchedKey;
        public int MinMatchedLength;
        public int MaxMatchedLength;

        public override bool Equals(object obj)
        {
            TrieSearchResult<T> other = obj as TrieSearchResult<T>;
            if (other == null)
                return false;

            // Result is dereferenced in both Equals and GetHashCode, so it must be set;
            // GetHashCode also needs MatchedKey.
            return Result.Equals(other.Result) && EditDistance == other.EditDistance && TriePrefixDistance == other.TriePrefixDistance
                   && MatchedKey == other.MatchedKey && MinMatchedLength == other.MinMatchedLength && MaxMatchedLength == other.MaxMatchedLength;
        }

        public override int GetHashCode()
        {
            return Result.GetHashCode() ^ EditDistance.GetHashCode() ^ TriePrefixDistance.GetHashCode() ^ MatchedKey.GetHashCode()
                   ^ MinMatchedLength.GetHashCode() ^ MaxMatchedLength.GetHashCode();
        }

        public override string ToString()
        {
            // Shows one number when both lengths are equal, otherwise a range such as "3 - 5".
            var lengthRange = MinMatchedLength == MaxMatchedLength ? MinMatchedLength.ToString() 
                : MinMatchedLength + " - " + MaxMatchedLength;
            return Result.ToString() + " (fuzzy distance: " + EditDistance + ", prefix distance: " + TriePrefixDistance
                   + ", matched: " + MatchedKey + ", matched length: " + lengthRange + ")";
        }
    }
}
