/*
 * Adds a ToJSON overload that takes a verbose flag, plus an enum of comparison modes.
 */
namespace VelsaTix.Core
{
    public enum eJSONItemPropertyCompare
    {
        ZeroValue,
        DefaultValue
    }

    public interface IJSONTransformableVerbosable : IJSONTransformable
    {
        string ToJSON(bool verbose);
    }
}
