/*
 * Lets an object report an Md5 string for itself.
 */
namespace VelsaTix.Core
{
    public interface IMd5
    {
        string GetMd5();
    }
}
