namespace VelsaTix.Core
{
    /// <summary>
    /// The name under which this library's current set calls MelveZo.HexaColor.
    /// </summary>
    public class HexaColor : global::MelveZo.HexaColor
    {
    }
}
