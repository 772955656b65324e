/*
 * Column names of a survey's portfolio links: link id, description, portfolio, default item,
 * layout, theme and expiry.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksTable : ITableSchemaEntityBelongsToSurvey
    {
        string LinkId { get; }
        string Description { get; }
        string PortfolioId { get; }
        string DefaultPortfolioItemId { get; }
        string LayoutId { get; }
        string ThemeId { get; }
        string ExpireAt { get; }
    }
}
