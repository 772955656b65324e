namespace VelsaTix.Core
{
    /// <summary>
    /// The name under which this library's current set calls MelveZo.JSON.
    /// </summary>
    public class JSON : global::MelveZo.JSON
    {
    }
}
