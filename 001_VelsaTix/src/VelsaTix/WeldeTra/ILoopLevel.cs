/*
 * A read-only id and caption, JSON-transformable and implementing IMD5.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface ILoopLevel : IJSONTransformable, IMD5
    {
        int Id { get; }
        string Caption { get; }
    }
}
