/*
 * Column names that describe a server: identity, address and url, ports and modes for its
 * services, a server reference id, modification dates and a browsing switch.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the servers table.
    /// </summary>
    public interface IServersTable : ITableSchemaEntity
    {
        string Version { get; }

        string Description { get; }

        string Guid { get; }

        string ServerType { get; }

        string IPAddress { get; }

        string Url { get; }
        
        string SyvonixVistaServerPort { get; }

        string SyvonixVistaServerMode { get; }

        string AvTasksManagerPort { get; }

        string AvTasksManagerMode { get; }

        string ServerReferenceId { get; }

        /// <summary>
        /// The only timeout column, and it belongs to the SyvonixVista server.
        /// </summary>
        string SyvonixVistaServerTimeout { get; }

        string SyvonixVistaManagerPort { get; }

        string SyvonixVistaWebSiteMode { get; }

        string DateLastModified { get; }

        string DateUpdate { get; }

        string DisableSurveyBrowsing { get; }
    }
}
