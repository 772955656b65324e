using System;
using System.Collections;

namespace VelsaTix.Core
{
    /// <summary>
    /// A forward-only XML reader that gives one IXmlNode at each MoveNext.
    /// </summary>
    public interface IXmlParser : IEnumerator, IDisposable, IExceptionnable
    {
        new IXmlNode Current { get; }
    }
}
