using System.Drawing;
using MelveZo;

namespace DranoRo
{
    /// <summary>
    /// All (98) and Custom (99) sit well apart from the data kinds 0 to 2, which leaves room to add
    /// more kinds in between.
    /// </summary>
    public enum eLegendDataType
    {
        Columns = 0,
        Rows = 1,
        Values = 2,
        All = 98,
        Custom = 99
    }

    /// <summary>
    /// Inherits the position and style of an annotation, and adds a header and footer, each with
    /// its own font.
    /// </summary>
    public interface IChartLegend : IChartAnnotation, IXMLTransformable
    {
        /// <summary>
        /// Legend title
        /// </summary>
        string Header
        {
            set;
            get;
        }

        /// <summary>
        /// Font to render the title
        /// </summary>
        IChartFont HeaderFont
        {
            set;
            get;
        }

        /// <summary>
        /// Legend footer
        /// </summary>
        string Footer
        {
            set;
            get;
        }

        /// <summary>
        /// Font to render the footer
        /// </summary>
        IChartFont FooterFont
        {
            set;
            get;
        }

        /// <summary>
        /// Flag if the legend is in a shadow background
        /// </summary>
        bool IsShadowBackground
        {
            set;
            get;
        }
    }
    
}
