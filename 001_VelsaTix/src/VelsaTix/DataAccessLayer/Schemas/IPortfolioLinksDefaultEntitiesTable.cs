/*
 * Same three columns as the allowed-entities table, for default entities.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksDefaultEntitiesTable : ITableSchemaBase
    {
        string PortfolioLinkId { get; }

        string EntityType { get; }

        string EntityId { get; }
    }
}
