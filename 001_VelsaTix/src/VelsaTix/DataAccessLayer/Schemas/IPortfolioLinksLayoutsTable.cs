/*
 * Named layout entity whose only extra column is a page path.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface IPortfolioLinksLayoutsTable : ITableSchemaEntity
    {
        string PagePath { get; }
    }
}
