using System.Linq;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using System.Security.Cryptography;
using System.Data;
using VelsaTix.Survey;

namespace VelsaTix.Exchange
{
    /// <summary>
    /// Gives access to the registered data-collection servers stored in the CCAServers table.
    /// </summary>
    public sealed class CCAServerFactory
    {
        #region "Public functions"

        /// <summary>
        /// Returns a collection of Collection based on specific conditions
        /// </summary>
        public static ICCAServerCollection GetCollection(IContext context)
        {
            return new CCAServerCollection(context);
        }

        /// <summary>        
        /// Create a CCAServer object (not loaded)
        /// </summary>
        /// <returns></returns>        
        public static ICCAServer GetCCAServer()
        {
            return new CCAServer();
        }

        /// <summary>
        /// Create a CCAServer object (loaded)
        /// </summary>        
        /// <param name="id">Identifier of the CCAServer</param>
        public static ICCAServer GetCCAServer(int id)
        {
            return new CCAServer(id);
        }
        #endregion

        #region "CCAServerCollection"
        private class CCAServerCollection : BasicListBase<ICCAServer>, ICCAServerCollection
        {
            private readonly IContext _context;

            // private to ensure that the object cas only be created by the factory method
            // cf. the "Public functions" region
            public CCAServerCollection(IContext context)
            {
                _context = context;

                // Only rows not flagged as deleted are listed, sorted by name.
                string query = "SELECT * FROM " + Table.CCAServers.TableName + " WHERE " +
                               Table.CCAServers.IsDeleted + "=0 ORDER BY " + Table.CCAServers.Name;

                this.LoadCollection(query);
            }

            /// <summary>
            /// Fill this collection based on the SQL query
            /// </summary>
            /// <param name="sqlQuery">SQL query allowing loading data</param>
            private void LoadCollection(string sqlQuery)
            {
                Query query = QueryFactory.GetQuery();
                // The reader is closed only after the loop finishes; an exception while reading or
                // building a server leaves it open.
                IDataReader dr = query.GetReader(sqlQuery);

                while (dr.Read())
                {
                    // Each row is wrapped with the context passed to the collection, while the
                    // server object itself is built with a null context.
                    Add(new CCAServer(new DbObjectComposite(_context, Table.CCAServers, dr)));
                }

                dr.Close();
            }

        }
        #endregion

        #region "OBJECT"


        /// <summary>
        /// Summary description for CCAServer
        /// </summary>
        private class CCAServer : DbObjectBase, ICCAServer
        {
            /// <summary>
            /// Default constructor
            /// </summary>
            public CCAServer() : base(null, Table.CCAServers)
            {
                // Not loaded: fields start at their defaults until set and saved.
                Init();
            }

            /// <summary>
            /// Constructor: loading the object
            /// </summary>
            public CCAServer(int id) : base(null, Table.CCAServers)
            {
                // Loads the row with this identifier through the base class.
                Init(id);
            }

            /// <summary>
            /// Constructor: loading the object from a composite object
            /// </summary>
            /// <param name="dbObject"></param>
            public CCAServer(DbObjectComposite dbObject) : base(null, Table.CCAServers)
            {
                // Takes its values from a row already read, so no further query is run per server.
                Init(dbObject);
            }

            /// <summary>
            /// information
            /// </summary>
            public string Description
            {
                get { return MyDbObject[Table.CCAServers.Description].ValueAsString; }
                set { MyDbObject[Table.CCAServers.Description].Value = value; }
            }

            /// <summary>
            /// Connection string
            /// </summary>
            public string SurveysConnectionString
            {
                get { return MyDbObject[Table.CCAServers.SurveysConnectionString].ValueAsString; }
                set { MyDbObject[Table.CCAServers.SurveysConnectionString].Value = value; }
            }
        }
        #endregion
    }
}
