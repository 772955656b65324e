using MelveZo;

namespace DranoRo
{
	/// <summary>
	/// Define the interface used to handle an axis.
	/// </summary>
    /// <remarks>In the current version, there is in total 4 axes and the name of each axis has no particle meaning.
    /// A Vertical or a Horizontal axis can be located at the top, bottom, left or at the right of a chart</remarks>
    public interface IChartAxis:IXMLTransformable
    {
        /// <summary>
        /// Get/Set the title for the axis
        /// </summary>
        string Title
        {
            get;
            set;
        }
        /// <summary>Get or set the title font of the axis</summary>
        IChartFont TitleFont
        {
            get;
            set;
        }
        /// <summary>Get or set the graduation font of the axis</summary>
        IChartFont GraduationFont
        {
            get;
            set;
        }
        /// <summary>Get or set the axis's line</summary>
        IChartLine Line
        {
            get;
            set;
        }
        /// <summary>Indicate if the scale is automatic or not</summary>
        bool IsAutoScale
        {
            // When true, ScaleMin and ScaleMax are not applied.
            get;
            set;
        }
        /// <summary>Get or set the minimum of the scale</summary>
        int ScaleMin
        {
            // Used only when IsAutoScale is false.
            get;
            set;
        }
        /// <summary>Get or set the maximum of the scale</summary>
        int ScaleMax
        {
            get;
            set;
        }
        /// <summary>Indicate if the sub gradation can be visible or not</summary>
        bool IsGraduation
        {
            get;
            set;
        }
        /// <summary>
        /// Max of units
        /// </summary>
        int MaxOfUnits
        {
            // Maximum number of major units drawn. SubUnitsLine styles the minor units.
            get;
            set;
        }
        /// <summary>
        /// Line of the unit
        /// </summary>
        IChartLine UnitsLine
        {
            get;
            set;
        }
        /// <summary>
        /// Max of sub units
        /// </summary>
        int MaxOfSubUnits
        {
            get;
            set;
        }
        /// <summary>
        /// Line of the sub unit
        /// </summary>
        IChartLine SubUnitsLine
        {
            get;
            set;
        }
    }
}
