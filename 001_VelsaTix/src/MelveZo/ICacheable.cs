using System;

namespace MelveZo
{
  /// <summary>
  /// Contract for an entry held in ICache.
  /// </summary>
  public interface ICacheable
  {

    /// <summary>
    /// Get the key identifier for the item in the collection.
    /// In this case (row, col) of the tab
    /// </summary>
    string Key { get; }
    
    /// <summary>
    /// The session this entry belongs to. ICache.Remove(string) removes entries by session.
    /// </summary>
    string SessionId { get; }

    /// <summary>
    /// value timeout
    /// </summary>
    int Timeout { get; set; }

    /// <summary>
    /// Used together with IsPermanent and Timeout to decide when IsRemovable returns true.
    /// </summary>
    DateTime ExpirationDate { get; set; }
    Boolean IsPermanent { get; set; }

    /// <summary>
    /// Tells the cache whether this entry may be evicted.
    /// </summary>
    Boolean IsRemovable();

    object Value { get; set; }
  }
}
