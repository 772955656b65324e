using System;
using MelveZo;

namespace TelneNo
{
  /// <summary>
  /// Fields can be looked up both by position and by name, and ContainsField checks whether a name
  /// is present before a keyed read.
  /// </summary>
  public interface IDbFieldCollection : ICloneable<IDbFieldCollection>
  {
    /// <summary>
    /// Add a dbField to ourself
    /// </summary>
    ///<param name="field" type="IDbField">
    ///  <para>The field to add</para>
    ///</param>
    void Add(IDbField Field);

    /// <summary>
    /// Clear the current hashlist for system
    /// </summary>
    void Clear();

    /// <summary>
    /// Return true if the collection contains the specified field
    /// </summary>
    bool ContainsField(string Name);

    /// <summary>
    /// To Get the number of Field in the collection
    /// </summary>
    int Count { get;}

    /// <summary>
    /// Get the Field with the specified index
    /// </summary>
    ///<param name="Index" type="int">
    ///  <para>The index of the field</para>
    ///</param>
    ///<returns type="IDbField">The field with the specified index</returns>
    IDbField this[int Index] { get; set;}

    /// <summary>
    /// Get the Field with the specified key
    /// </summary>
    ///<param name="Key" type="String">
    ///  <para>The key of the field</para>
    ///</param>
    ///<returns type="IDbField">The field with the specified key</returns>
    IDbField this[string Key] { get;set;}
  }
}
