/*
 * Per portfolio link and entity type, columns for visibility and selection mode.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksVisibleEntitiesTable : ITableSchemaBase
    {
        string PortfolioLinkId { get; }
        string EntityType { get; }
        string Visibility { get; }
        string SelectionMode { get; }
    }
}
