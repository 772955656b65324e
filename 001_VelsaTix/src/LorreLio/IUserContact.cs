/*
 * A read-only contact with a type, a numeric id, a GUID string and a name, which can be rendered
 * as JSON.
 */
using System;
using MelveZo;
namespace LorreLio
{
    public interface IUserContact : IJSONTransformable
    {
        int Type { get; }
        int Id { get; }
        string GUID { get; }
        string Name { get; }
    }
}
