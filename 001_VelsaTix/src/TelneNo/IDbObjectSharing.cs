using MelveZo;
using LorreLio;

namespace TelneNo
{
  /// <summary>
  /// Interface that define basic Syvonix DB objects
  /// </summary>
  public interface IDbObjectSharing : IDbObject
  {
    /// <summary>
    /// Gets the shared users and user groups informations
    /// </summary>
    IUserSharingCollection GetSharings();

    /// <summary>
    /// Saves the specified sharings
    /// </summary>
    /// <param name="collection">Shared users and user groups collection</param>
    /// <returns>True if the setting attributes don't change, otherwise false.</returns>
    bool SaveSharing( IUserSharingBaseCollection collection );

    /// <summary>
    /// Deletes the specified sharings
    /// </summary>
    /// <param name="collection">Shared users and user groups collection</param>
    /// <returns>True if the setting attributes don't change, otherwise false.</returns>
    bool DeleteSharing(IUserSharingBaseCollection collection);
  }
}
