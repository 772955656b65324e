/*
 * Collects every row flagged as deleted (isDeleted non-zero) from a fixed list of tables into one
 * list when the bin is constructed. A factory turns each row into an object, and the list is
 * sorted by deletion date, oldest first, then by name. Remove and Restore do not use that list:
 * they build a fresh object from a table name and id, delegate to it, and copy its LastException
 * on failure. RemoveAll tries every loaded item and then logs one event. Only the constructor
 * fills the list, so Count and the indexer still show the loaded items after any removal.
 */
using System;
using System.Collections;
using System.Data;
using TelneNo.DbMap;
using TelvoVik;

namespace TelneNo
{
    public class RecycleBin : IRecycleBin
    {
        /// <summary>
        /// The tables that the bin looks into: name, id field and name field.
        /// </summary>
        private static readonly string[][] Tables =
        {
            new[] {AV_COMPANIES.TABLE_NAME, AV_COMPANIES.ID, AV_COMPANIES.NAME},
            new[] {AV_GROUPS.TABLE_NAME, AV_GROUPS.ID, AV_GROUPS.NAME},
            new[] {AV_USERS.TABLE_NAME, AV_USERS.ID, AV_USERS.NAME},
            new[] {AV_RIGHTS.TABLE_NAME, AV_RIGHTS.ID, AV_RIGHTS.NAME},
            new[] {AV_SURVEYS.TABLE_NAME, AV_SURVEYS.ID, AV_SURVEYS.NAME},
            new[] {AV_LANGUAGES.TABLE_NAME, AV_LANGUAGES.ID, AV_LANGUAGES.NAME},
            new[] {AV_CHARTTEMPLATES.TABLE_NAME, AV_CHARTTEMPLATES.ID, AV_CHARTTEMPLATES.NAME},
            new[] {AV_WEIGHTING.TABLE_NAME, AV_WEIGHTING.ID, AV_WEIGHTING.NAME},
            new[] {AV_SUBPOPULATION.TABLE_NAME, AV_SUBPOPULATION.ID, AV_SUBPOPULATION.NAME},
            new[] {AV_CALCULATED_QUESTION.TABLE_NAME, AV_CALCULATED_QUESTION.ID, AV_CALCULATED_QUESTION.NAME},
            new[] {AV_TABSTYLES.TABLE_NAME, AV_TABSTYLES.ID, AV_TABSTYLES.NAME},
            new[] {AV_PORTFOLIO.TABLE_NAME, AV_PORTFOLIO.ID, AV_PORTFOLIO.NAME}
        };

        /// <summary>
        /// Holds IDbObject instances from all tables, in the order set by Sort.
        /// </summary>
        private ArrayList _items;

        public RecycleBin()
        {
            Load();
        }

        private void Load()
        {
            _items = new ArrayList();

            foreach (string[] table in Tables)
            {
                LoadFromTable(table[0], table[1], table[2]);
            }

            // The final order comes from this sort, so the descending ORDER BY in each query does
            // not survive it.
            Sort();
        }

        private void Sort()
        {
            _items.Sort(new RecycleBinComparer());
        }

        private void LoadFromTable(string tableName, string fieldId, string fieldName)
        {
            // The table name always comes from Tables, because Load is the only caller.
            string sql = "SELECT * FROM " + tableName + " WHERE isDeleted<>0 ORDER BY DeletionDate desc";
            Query query = QueryFactory.GetQuery();
            // Fetched once per table and shared by every composite built from that table's rows.
            DataTable schemaTable = query.GetSchemaTable(tableName);

            IDataReader dr = query.GetReader(sql);
            // A null reader leaves this table out and records no error.
            if (dr == null) return;

            while (dr.Read())
            {
                // Built while the reader is on the current row, before the next Read moves it.
                DbObjectComposite dbObjectComposite = new DbObjectComposite(tableName, fieldId, fieldName, schemaTable, dr);
                // The factory picks the concrete object type for the table.
                IDbObject dbObject = DbObjectFactory.CreateNew(tableName, dbObjectComposite);
                _items.Add(dbObject);
            }

            dr.Close();
        }

        private class RecycleBinComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                IDbObject x1 = (IDbObject)x;
                IDbObject y1 = (IDbObject)y;
                // The earlier deletion date sorts first. Equal dates fall back to an ordinal name
                // comparison, so "Beta" comes before "alpha" because 'B' (66) is below 'a' (97).
                if (x1.DeletionDate < y1.DeletionDate)
                    return -1;
                return x1.DeletionDate > y1.DeletionDate ? 1 : string.CompareOrdinal(x1.Name, y1.Name);
            }
        }

        /// <summary>
        /// Indexes the sorted list; an index outside 0 to Count-1 makes ArrayList throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IDbObject this[int index] { get { return (IDbObject)_items[index]; } }

        public bool Remove(string tableName, int id)
        {
            IDbObject dbObject = GetDbObject(tableName, id);
            if (dbObject == null) return false;

            bool success = dbObject.Remove();

            if (!success)
            {
                // Set only on failure, so a successful call leaves any earlier exception in place.
                LastException = dbObject.LastException;
            }

            return success;
        }

        public bool Restore(string tableName, int id)
        {
            IDbObject dbObject = GetDbObject(tableName, id);
            if (dbObject == null) return false;

            bool success = dbObject.Restore();

            if (!success)
            {
                LastException = dbObject.LastException;
            }

            return success;
        }

        /// <summary>
        /// Keeps going after failures, so LastException ends up holding the exception of the last
        /// item that failed. An empty bin returns true.
        /// </summary>
        public bool RemoveAll()
        {
            bool success = true;

            // try to remove each deleted items in the recycle bin and keep failed ones
            foreach (IDbObject dbObject in _items)
            {
                if (!dbObject.Remove())
                {
                    LastException = dbObject.LastException;
                    success = false;
                }
            }
            // Logged whether or not any item failed.
            LogEvent.AddEvent(LogEvent.eType.Infos, "Empty the recycle bin", "", "TelneNo.RecycleBin.RemoveAll();");
            return success;
        }
        public int Count
        {
            get
            {
                return _items.Count;
            }
        }

        public Exception LastException { get; private set; }

        /// <summary>
        /// Returns null and sets LastException when the table name is not in Tables or the factory
        /// yields no object.
        /// </summary>
        private IDbObject GetDbObject(string tableName, int id)
        {
            // The table name must be one of the bin's tables so its id and name fields are known.
            string[] table = Array.Find(Tables, t => string.Equals(t[0], tableName, StringComparison.OrdinalIgnoreCase));
            // Passes the spelling from Tables rather than the caller's, since the match ignores
            // case.
            IDbObject dbObject = table == null ? null : DbObjectFactory.CreateNew(table[0], new DbObjectComposite(table[0], table[1], table[2], id));

            if (dbObject == null)
            {
                LastException = new Exception("Cannot load the object");
                return null;
            }

            return dbObject;
        }
    }
}
