/*
 * A read-only id and name, JSON-transformable and implementing IMD5.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface IUniverse : IJSONTransformable, IMD5
    {
        int Id { get; }
        string Name { get; }
    }
}
