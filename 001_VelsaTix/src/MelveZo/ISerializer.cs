/*
 * Writes an element to a named file and returns whether it succeeded, and reads an element back
 * from a file.
 */
using System.Runtime.InteropServices;

namespace MelveZo
{
    [ComVisible(false)]
    public interface ISerializer<T> : IExceptionnable
    {
        bool Serialize(T Element, string FileName);
        T Deserialize(string FileName);
    }
}
