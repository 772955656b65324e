/*
 * Two modes numbered 0 and 1, named for zero values and default values.
 */
namespace MelveZo
{
    public enum eJSONItemPropertyCompare
    {
        ZeroValue = 0,
        DefaultValue = 1
    }
}
