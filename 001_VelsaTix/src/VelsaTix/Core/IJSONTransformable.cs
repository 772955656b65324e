/*
 * Single-method contract for objects that render themselves as a JSON string.
 */
namespace VelsaTix.Core
{
    public interface IJSONTransformable
    {
        string ToJSON();
    }
}
