/*
 * A type that renders itself as a JSON string through ToJSON.
 */
namespace MelveZo
{
    public interface IJSONTransformable
    {
        string ToJSON();
    }
}
