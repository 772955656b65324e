namespace MelveZo
{
    /// <summary>
    /// Interface to describe a IExtendedListItem object.
    /// </summary>
	public interface IExtendedListItem
	{
        /// <summary>
        /// only requirement for an extended item is to get a unique identifier regarding the
        /// whole collection.
        /// </summary>
        string UniqueIdentifier { get; }
    }
}
