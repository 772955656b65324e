using System;
using System.Collections;
using System.Data;
using VelsaTix.Core;

namespace VelsaTix.DataAccessLayer
{
    /// <summary>
    /// Holds soft-deleted rows from several tables and restores or removes them one at a time.
    /// </summary>
    public class RecycleBin : IRecycleBin
    {
        private ArrayList _items;
        private readonly IContext _context;

        public RecycleBin(IContext context)
        {
            _context = context;

            // The list is loaded once here, so Count and the indexer show the state at
            // construction.
            Load();
        }

        private void Load()
        {
            // Start from a new list so that reloading never adds the same item twice.
            _items = new ArrayList();

            LoadFromTable(Schemas.Table.Companies);
            LoadFromTable(Schemas.Table.Groups);
            LoadFromTable(Schemas.Table.Users);
            LoadFromTable(Schemas.Table.Rights);
            LoadFromTable(Schemas.Table.Surveys);
            LoadFromTable(Schemas.Table.Languages);
            LoadFromTable(Schemas.Table.ChartTemplates);
            LoadFromTable(Schemas.Table.Weightings);
            LoadFromTable(Schemas.Table.SubPopulations);
            LoadFromTable(Schemas.Table.CalculatedQuestions);
            LoadFromTable(Schemas.Table.TabStyles);
            LoadFromTable(Schemas.Table.Portfolios);

            // Sorting after all tables are loaded merges them into one order, replacing the
            // per-table SQL order.
            Sort();
        }

        private void Sort()
        {
            _items.Sort(new RecycleBinComparer());
        }

        private void LoadFromTable(Schemas.ITableSchemaEntity schemaEntity)
        {
            // Selects rows whose deleted flag is non-zero in this table.
            string sql = "SELECT * FROM " + schemaEntity.TableName + " WHERE " + schemaEntity.IsDeleted + "<>0 ORDER BY " + schemaEntity.DeletedAt + " desc";
            Query query = QueryFactory.GetQuery();

            IDataReader dr = query.GetReader(sql);
            // A null reader means the table adds nothing and loading carries on with the next
            // table.
            if (dr == null) return;

            while (dr.Read())
            {
                DbObjectComposite dbObjectComposite = new DbObjectComposite(_context, schemaEntity,
                                                                                          dr);
                // The factory picks the concrete object type for the table's schema.
                IDbObject dbObject = DbObjectFactory.CreateNew(_context, schemaEntity, dbObjectComposite);
                _items.Add(dbObject);
            }

            dr.Close();
        }

        /// <summary>
        /// Orders by DeletedAt and, when the times are equal, by Name using ordinal comparison so
        /// the order is stable.
        /// </summary>
        private class RecycleBinComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                IDbObject x1 = (IDbObject)x;
                IDbObject y1 = (IDbObject)y;
                if (x1.DeletedAt < y1.DeletedAt)
                    return -1;
                return x1.DeletedAt > y1.DeletedAt ? 1 : string.CompareOrdinal(x1.Name, y1.Name);
            }
        }

        public IDbObject this[int index] { get { return (IDbObject)_items[index]; } }

        public bool Remove(string tableName, int id)
        {
            // Returns false without throwing when the object cannot be built; LastException then
            // holds the reason.
            IDbObject dbObject = GetDbObject(tableName, id);
            if (dbObject == null) return false;

            bool success = dbObject.Remove();

            // The object's error is copied only on failure, so an earlier error stays after a
            // later success.
            if (!success)
            {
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
        /// Keeps going after a failure, so LastException holds only the last error. Items are not
        /// dropped from the list.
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
            // The log entry is written whether or not every removal succeeded.
            VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(_context, "Empty the recycle bin", "", System.Diagnostics.EventLogEntryType.Information));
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

        private IDbObject GetDbObject(string tableName, int id)
        {
            // The table name must be known to Schemas.Table so it can be turned into a schema.
            Schemas.ITableSchemaEntity schemaEntity = Schemas.Table.GetSchemaByTableName(tableName);
            // Builds the object from its id, not from the list loaded at construction.
            DbObjectComposite dbObjectComposite = new DbObjectComposite(_context, schemaEntity, id);

            IDbObject dbObject = DbObjectFactory.CreateNew(_context, schemaEntity, dbObjectComposite);

            if (dbObject == null)
            {
                LastException = new Exception("Cannot load the object");
                return null;
            }

            return dbObject;
        }
    }
}
