using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MelveZo
{
  /// <summary>
  /// Common interface to avoid ArrayList
  /// The Command mains that you delete by setting to null, 
  /// the indexes stays the same for all other items regarding the collection rank.
  /// The Pack command will set again all indexes coherently
  /// 
  /// .NET collection doesn't seems to allow COM interop accessInterface.
  /// So the keyword [ClassInterface(ClassInterfaceType.AutoDual)] has been added on the collection.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  [ComVisible(false)]
  public interface IBasicList<T> : ICollectionBase
  {
    /// <summary>
    /// Per the list contract, deleting by setting an entry to null leaves every other index
    /// unchanged.
    /// </summary>
    T this[int Index] { get; set; }
    /// <summary>
    /// Appends the item at the end of the list.
    /// </summary>
    void Add(T item);
    void Insert(int index, T item);
    int IndexOf(T Item);
    /// <summary>
    /// Starts the search at StartIndex.
    /// </summary>
    int IndexOf(T Item, int StartIndex);
    void Remove(T Item);
    void RemoveAt(int Index);
    /// <summary>
    /// A typed enumerator, so callers can use foreach without casting.
    /// </summary>
    IEnumerator<T> GetEnumerator();
  }
}
