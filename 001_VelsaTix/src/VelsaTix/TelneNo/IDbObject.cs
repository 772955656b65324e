/*
 * A stored object: id, name, ApplyTo, creator, updater and deleter ids with double timestamps, a
 * deleted flag, and Save, Delete, Remove and Restore, each of which returns whether it succeeded.
 */
using MelveZo;

namespace VelsaTix.TelneNo
{
    public interface IDbObject : IExceptionnable, IMD5
    {
        int Id { get; }
        string Name { get; set;}
        int ApplyTo { get; set; }
        int CreatedBy { get; }
        double CreationDate { get; }
        int UpdatedBy { get; }
        double UpdateDate { get; }
        bool IsDeleted { get; }
        int DeletedBy { get; }
        double DeletionDate { get; }
        bool Save();
        bool Delete();
        bool Remove();
        bool Restore();
    }
}
