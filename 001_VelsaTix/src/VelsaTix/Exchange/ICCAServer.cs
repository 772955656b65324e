#region

using System;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;

#endregion

namespace VelsaTix.Exchange
{
  /// <summary>
  /// Server record that carries the connection string for surveys, so anyone able to read it can
  /// reach the survey database.
  /// </summary>
  public interface ICCAServer : IDbObject, IExceptionnable, IMd5
  {
    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    String Description { get; set; }

    /// <summary>
    /// Gets or sets the surveys connection string.
    /// </summary>
    /// <value>The surveys connection string.</value>
    string SurveysConnectionString { get; set; }
  }
}
