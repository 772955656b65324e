using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the SyvonixVista database version.
    /// </summary>
    public interface IDatabaseVersionTable : ITableSchemaBase
    {
        /// <summary>
        /// Column name.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string DateLastModified { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string DateUpdate { get; }
        
        /// <summary>
        /// Column name.
        /// </summary>
        string CompanyName { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string License { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string GUID { get; }

        /// <summary>
        /// Column name.
        /// </summary>
        string ChartLibraryRevision { get; }
    }
}
