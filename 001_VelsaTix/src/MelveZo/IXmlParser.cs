using System;
using System.Collections;

namespace MelveZo
{
    /// <summary>
    /// A forward-only XML reader that gives one IXmlNode at each MoveNext.
    /// </summary>
    public interface IXmlParser : IEnumerator, IDisposable, IExceptionnable
    {
        new IXmlNode Current { get; }
    }
}
