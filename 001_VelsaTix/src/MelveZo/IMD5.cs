namespace MelveZo
{
    /// <summary>
    /// Represents the signable capability of VelsaTix.
    /// </summary>
    public interface IMD5
    {
        /// <summary>
        /// Returns an MD5 signature of the object's state.
        /// </summary>
        string GetMD5();
    }
}
