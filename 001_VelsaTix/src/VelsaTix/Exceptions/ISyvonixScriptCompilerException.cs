namespace VelsaTix.Exceptions
{
  /// <summary>
  /// Compiler error raised from a syvonix script. Start and Length mark the faulty span inside
  /// Script, so both are offsets into that string.
  /// </summary>
  public interface ISyvonixScriptCompilerException : System.Runtime.InteropServices._Exception
  {

    /// <summary>
    /// Gets error code of syvonix script.
    /// </summary>
    /// <value>The error code.</value>
    int ErrorCode { get; }

    /// <summary>
    /// Gets value which indicates the start of problem in the script.
    /// </summary>
    /// <value>The start.</value>
    int Start { get; }

    /// <summary>
    /// Gets length of problem in the script.
    /// </summary>
    /// <value>The length.</value>
    int Length { get; }

    /// <summary>
    /// Gets the script which is the origin of the compiler exception.
    /// </summary>
    /// <value>The script.</value>
    string Script { get; }
  }
}
