using System;

namespace VelsaTix.DataAccessLayer
{
    /// <summary>
    /// Recycle bin of deleted objects.
    /// </summary>
    public interface IRecycleBin
    {
        /// <summary>
        /// The index is a position in the bin; Remove and Restore identify entries by table name
        /// and id instead.
        /// </summary>
        IDbObject this[int index] { get; }

        /// <summary>
        /// Removes from RecycleBin.
        /// </summary>
        bool Remove(string tableName, int id);

        /// <summary>
        /// Restore.
        /// </summary>
        bool Restore(string tableName, int id);

        /// <summary>
        /// Removes all.
        /// </summary>
        bool RemoveAll();
        
        /// <summary>
        /// The number of deleted objects currently in the bin.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Holds the error behind the last false result.
        /// </summary>
        Exception LastException { get; }
    }
}
