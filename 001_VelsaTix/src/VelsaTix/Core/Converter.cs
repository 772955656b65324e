namespace VelsaTix.Core
{
    /// <summary>
    /// The name under which this library's current set calls MelveZo.Converter.
    /// </summary>
    public class Converter : global::MelveZo.Converter
    {
    }
}
