/*
 * Column names of the groups table: owning company, defaults for tab style, survey and plugin,
 * licence contact and expiry, analysis hiding, a Guid and the concurrent-user switch.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the groups table.
    /// </summary>
    public interface IGroupsTable : ITableSchemaEntity
    {
        string CompanyId { get; }

        string Description { get; }

        string DefaultTabStyle { get; }

        string DefaultSurvey { get; }

        string DefaultPlugin { get; }

        string LicenceEmail { get; }

        string LicenceExpiration { get; }

        string LicenceSendto { get; }

        string HideAnalysis { get; }

        string Guid { get; }

        string DisableConcurrentUsers { get; }
    }
}
