using MelveZo;

namespace DranoRo
{
	/// <summary>
	/// Collection of IDranoRoAxis objects
	/// </summary>
    /// <remarks>This collection as 4 elements, there is no particular reason for that</remarks>
    public interface IChartAxisCollection : IXMLTransformable
    {
        /// <summary>
        /// Get/Set the axis at the given location
        /// </summary>
        IChartAxis this[eAxis Location]
        {
            // Axes are addressed by eAxis location rather than by numeric index.
            get;
            set;
        }

        /// <summary>
        /// Returns the total of elements contained in the current collection
        /// </summary>
        int Count
        {
            // Number of axes held.
            get;
        }
    }
}
