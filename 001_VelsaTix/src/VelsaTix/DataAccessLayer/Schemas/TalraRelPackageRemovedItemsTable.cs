/*
 * Columns that record items removed from a package, with their responses.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    public interface TalraRelPackageRemovedItemsTable : ITableSchemaBase
    {
        string PackageId { get; }

        string ItemKey { get; }

        string ItemResponses { get; }
    }
}
