/*
 * Column names that attach a resource, with key, action and title, to a portfolio link.
 */
using System;

namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksResourcesTable : ITableSchemaBase
    {
        string Key { get; }

        string PortfolioLinkId { get; }

        string ResourceId { get; }

        string Action { get; }

        string Title { get; }
    }
}
