/*
 * Exposes a read-only universe id and name, with JSON output and an MD5 hash.
 */
using MelveZo;

namespace WeldeTra
{
    public interface IUniverse : IJSONTransformable, IMD5
    {
        int Id
        {get ;}
        string Name
        {get;}
    }
}
