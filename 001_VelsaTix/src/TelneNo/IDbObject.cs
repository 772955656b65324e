using MelveZo;

namespace TelneNo
{
  /// <summary>
  /// Interface that define basic Syvonix DB objects
  /// </summary>
  public interface IDbObject : IExceptionnable, IMD5
  {
    
    /// <summary>
    /// Get the id of the object
    /// </summary>
    int Id { get;}

    /// <summary>
    /// Unlike the other audit members, Name can be set directly; the audit fields are read-only
    /// here.
    /// </summary>
    string Name { get; set;}

    /// <summary>
    /// Get the primary server where the objects are stored
    /// </summary>
    int ApplyTo { get; set;}

    /// <summary>
    /// Get the creator id of the object
    /// </summary>
    int CreatedBy { get;}

    /// <summary>
    /// Get the creation date of the object
    /// </summary>
    double CreationDate { get;}

    /// <summary>
    /// Get the user id of the last updater
    /// </summary>
    int UpdatedBy { get;}

    /// <summary>
    /// Get the date of the last update
    /// </summary>
    double UpdateDate { get;}

    /// <summary>
    /// Get if the object is deleted / in the recycling bin
    /// </summary>
    bool IsDeleted { get;}

    /// <summary>
    /// Get the user id of the deleter
    /// </summary>
    int DeletedBy { get;}

    /// <summary>
    /// Get the delete date
    /// </summary>
    double DeletionDate { get;}

    /// <summary>
    /// Save the object datas into the database
    /// </summary>
    bool Save();

    /// <summary>
    /// Mark the object deleted
    /// </summary>
    bool Delete();

    /// <summary>
    /// Remove the object from the database
    /// </summary>
    bool Remove();

    /// <summary>
    /// Restore (= undelete = unmarkdeleted the object
    /// </summary>
    bool Restore();
  }
}
