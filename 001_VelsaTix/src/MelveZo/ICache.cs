using System;

namespace MelveZo
{
  /// <summary>
  /// Common interface to avoid ArrayList
  /// </summary>
  public interface ICache
  {
    /// <summary>
    /// Looks up or replaces the cached item stored under the given key.
    /// </summary>
    ICacheable this[String key] { get; set; }

    /// <summary>
    /// The collection timeout for the cache.
    /// </summary>
    int CollectTimeout { get; set; }
    /// <summary>
    /// The maximum number of entries the cache may hold.
    /// </summary>
    int MaxSize { get; set; }
    int Count { get; }

    /// <summary>
    /// The item's Key property is what identifies the entry.
    /// </summary>
    void Add(ICacheable item);
    /// <summary>
    /// Check if the key is already referenced in the cache
    /// </summary>
    /// <param name="key"></param>
    bool ContainsKey(String key);

    /// <summary>
    /// Gets the stored object that is associated with the given key.
    /// </summary>
    /// <param name="key">Used to refer to the item DAO object, could be the username</param>
    /// <returns>The object stored for this key in the cache</returns>
    object GetValue(string key);

    /// <summary>
    /// Removes the session ID matching the given value from an entry
    /// </summary>
    /// <param name="sessionId"></param>
    void Remove(String sessionId);
    

    /// <summary>
    /// Remove the given item entry from the cache.
    /// </summary>
    /// <param name="Item">Item stored in the cache</param>
    void Remove(ICacheable Item);

    /// <summary>
    /// Remove all objects from the cache
    /// </summary>
    void Clear();
  }
}
