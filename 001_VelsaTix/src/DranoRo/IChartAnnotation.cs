using MelveZo;

namespace DranoRo
{
	/// <summary>
    /// The chart annotation interface
	/// </summary>
    public interface IChartAnnotation:IXMLTransformable
    {
        /// <summary>
        /// Get/Set if the annotation is visible
        /// </summary>
        bool IsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or Sets the data format option (Value/percentage)
        /// </summary>
        eLegendDataType DataFormat
        {
            // Chooses whether the annotation shows values or percentages.
            get;
            set;
        }


        /// <summary>Get or set the font of the data</summary>
        IChartFont DataFont
        {
            get;
            set;
        }

        /// <summary>Get or set the style of the annotation</summary>
        eAnnotationStyle Style
        {
            get;
            set;
        }

        /// <summary>Get or set the fill effect of the annotation</summary>
        IChartFillEffect FillEffect
        {
            get;
            set;
        }
    }
}
