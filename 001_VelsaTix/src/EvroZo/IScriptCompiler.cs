/*
 * Declares a script compiler that reports success from Compile as a bool and exposes an object
 * Result and its last exception.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace EvroZo
{
    [System.CLSCompliant(false)]
    public interface IScriptCompiler
    {
        bool Compile(string Script);
        object Result { get; }
        IScriptCompilerException LastException
        {
            get;
        }
    }

    /// <summary>
    /// Answers, by string key, whether a hierarchical item is visible.
    /// </summary>
    public interface IScriptCompilerHierarchicaLevelFilter
    {
        bool IsVisibleItem(string Key);
    }

    /// <summary>
    /// Adds to the exception the script and the int start and length within it.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IScriptCompilerException : _Exception, ISerializable
    {
        int Start { get; }
        int Length { get; }

        string Script { get; }
    }
}
