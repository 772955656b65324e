using System.IO;

namespace VelsaTix.Layout
{
  using System;
  using Core;
  using DataAccessLayer;


  /// <summary>
  /// Table style stored as LESS. GetCompiledDefinition turns it into JSON CSS, using the keys in
  /// eJSONStylesheet. Version is an eTabStyleVersion value from 201 to 301.
  /// </summary>
  public interface ITabStyle : IDbObjectSharing, IXmlTransformable, IJSONTransformableVerbosable
  {
    /// <summary>
    /// Gets a value indicating whether the current instance is the default style
    /// </summary>
    /// <value><c>true</c> if the current instance is the default style; otherwise, <c>false</c>.</value>
    bool IsDefault { get; }

    /// <summary>
    /// Gets the name of the root class.
    /// </summary>
    /// <value>The name of the root class.</value>
    string RootClassName { get; set; }

    /// <summary>
    /// Gets or sets the definition.
    /// </summary>
    /// <value>The definition.</value>
    string Definition { get; set; }

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>The version.</value>
    int Version { get; }

    /// <summary>
    /// Gets the compiled definition (LESS definition translated to JSON CSS definition).
    /// </summary>
    /// <returns></returns>
    string GetCompiledDefinition();

    /// <summary>
    /// Exports the specified format on the specified stream.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="outputStream">The output stream.</param>
    void Export(eTabStyleFormat format, Stream outputStream);
  }

  /// <summary>
  /// The tab styles that a user may use.
  /// </summary>
  public interface ITabStyleCollection : IBasicList<ITabStyle>, IJSONTransformableVerbosable
  {
  }
}
