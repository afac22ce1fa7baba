using System;

namespace Zennetia.Navigation.SQLitePersistence.Migration.DataAccess
{
    /// <summary>
    /// Defines a life-cycle based data reader from a low-level database.
    /// </summary>
    public interface IDataReader : IDisposable
    {
        /// <summary>
        /// Gets the number of columns in the current row.
        /// </summary>
        int FieldCount { get; }

        /// <summary>
        /// Try and advance the reader to the next record.
        /// </summary>
        /// <returns>
        /// true if there are more rows; otherwise false.
        /// </returns>
        bool Read();

        /// <summary>
        /// Gets the column name based on the column index.
        /// </summary>
        /// <param name="index">The column index.</param>
        /// <returns>
        /// The column name.
        /// </returns>
        string GetName(int index);

        /// <summary>
        /// Gets the value of a column.
        /// </summary>
        /// <param name="index">The column index.</param>
        /// <returns>
        /// The value of the column.
        /// </returns>
        object GetValue(int index);
    }
}
