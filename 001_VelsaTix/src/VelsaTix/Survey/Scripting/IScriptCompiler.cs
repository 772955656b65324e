/*
 * Declares a compile step that reports success as a bool, exposes its product as an untyped
 * Result, and keeps the latest failure in LastException, both read after calling Compile.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using VelsaTix.Exceptions;
using VelsaTix.Security;

namespace VelsaTix.Survey.Scripting
{
    public interface IScriptCompiler
    {
        bool Compile(string script);

        object Result { get; }

        ISyvonixScriptCompilerException LastException { get; }
    }
}
