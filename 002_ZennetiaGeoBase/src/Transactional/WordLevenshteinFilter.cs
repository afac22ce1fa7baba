using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Indexes;

namespace Zennetia.GeoBase.Transactional
{
    /// <summary>Filter fields that can be compared with the Word Levenshtein function</summary>
    public class WordLevenshteinFilter : ColumnFilter
    {
        WordLevenshtein _lev;
        uint _maxDistance;

        /// <summary>
        /// Construct a filter that compares strings with a word Levenshtein distance comparison
        /// </summary>
        /// <param name="column">String column to compare</param>
        /// <param name="lev"><see cref="WordLevenshtein"/> object the records must be within a distance from</param>
        /// <param name="maxDistance">The maximum distance in words, from the <code>lev</code> value for a record to be a match</param>
        public WordLevenshteinFilter(string column, WordLevenshtein lev, uint maxDistance) : base(column)
        {
            _lev = lev;
            _maxDistance = maxDistance;
        }

        internal override string GetWhereClause(string table, DataType dataType)
        {
            // The native handle is written into the SQL so the registered wordlevenshtein function
            // can find the comparison object; the filter is only valid while that object lives.
            return string.Format("wordlevenshtein({0}, {1}) <= {2}", m_column, _lev.NativeHandle, _maxDistance);
        }

        internal override bool FilterRecord(Record record)
        {
            var field = record[Column];
            // Only string fields are accepted; any other type throws, and a null field throws
            // NullReferenceException when its type is read.
            if (field is string)
                return true;
            throw new System.NotSupportedException("Cannot have an WordLevenshteinFilter on a column of type " + field.GetType());
        }
    }
}
