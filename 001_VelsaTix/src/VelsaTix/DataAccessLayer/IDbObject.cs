using VelsaTix.Core;

namespace VelsaTix.DataAccessLayer
{
    /// <summary>
    /// Defines the basic element to allow the serialization
    /// of a simple DataBase object.
    /// </summary>
    public interface IDbObject : IExceptionnable, IMd5
    {
        /// <summary>
        /// The database key, which cannot be set from outside.
        /// </summary>
        int Id { get; }

        string Name { get; set; }

        /// <summary>Contains a value specifying what sub-sort of object the implementation actually is.</summary>
        int ApplyTo { get; set; }

        int CreatedBy { get; }

        /// <summary>
        /// Timestamps are stored as doubles; convert them consistently with how they were written.
        /// </summary>
        double CreatedAt { get; }

        int UpdatedBy { get; }

        double UpdatedAt { get; }

        /// <summary>
        /// Delete only marks the object (IsDeleted, DeletedBy, DeletedAt) so Restore can undo it;
        /// Remove erases it for good.
        /// </summary>
        bool IsDeleted { get; }

        int DeletedBy { get; }

        double DeletedAt { get; }

        /// <summary>
        /// A readable type name, used in messages.
        /// </summary>
        string FriendlyTypeName { get; }

        /// <summary>
        /// Saves this object.
        /// </summary>
        /// <returns>True if the operation is a success, False otherwise.</returns>
        bool Save();

        /// <summary>
        /// Deletes this object.
        /// </summary>
        /// <returns>True if the operation is a success, False otherwise.</returns>
        bool Delete();

        /// <summary>
        /// Completely removes this object from the database.
        /// </summary>
        /// <returns>True if the operation is a success, False otherwise.</returns>
        bool Remove();

        /// <summary>
        /// Restores this object from the database.
        /// </summary>
        /// <returns>True if the operation is a success, False otherwise.</returns>
        bool Restore();
    }
}
