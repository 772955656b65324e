namespace MelveZo
{
    /// <summary>
    /// Represents a JSON tranformable object that provides the capability
    /// to generate verbose information
    /// </summary>
    public interface IJSONTransformableVerbosable : IJSONTransformable
    {
        /// <summary>
        /// The verbose flag asks for extra information on top of the plain JSON output.
        /// </summary>
        string ToJSON(bool verbose);
    }
}
