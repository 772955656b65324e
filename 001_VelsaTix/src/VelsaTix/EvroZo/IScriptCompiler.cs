/*
 * A compiler contract: Compile takes script text and returns a bool, and Result exposes an object.
 * LastException returns a typed exception that carries an error code, a start, a length and the
 * script.
 */
using System;

using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace VelsaTix.EvroZo
{
    [System.CLSCompliant(false)]
    public interface IScriptCompiler
    {
        bool Compile(string script);
        object Result { get; }  

        IScriptCompilerException LastException { get; }
    }

    [System.CLSCompliant(false)]
    public interface IScriptCompilerException : _Exception, ISerializable
    {
        int ErrorCode { get; }
        int Start { get; }
        int Length { get; }
        string Script { get; }
    }
}
