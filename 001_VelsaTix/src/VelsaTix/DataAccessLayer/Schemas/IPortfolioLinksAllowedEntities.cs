/*
 * Column names linking a portfolio link to entity types and ids.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksAllowedEntities : ITableSchemaBase
    {
        string PortfolioLinkId { get; }

        string EntityType { get; }

        string EntityId { get; }
    }
}
