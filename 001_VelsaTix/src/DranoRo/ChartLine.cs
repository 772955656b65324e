using System.Drawing;
using System.Drawing.Drawing2D;
using MelveZo;

namespace DranoRo
{
    /// <summary>
    /// None (0) is a valid line type, so a line with no style can still be stored with a size and a
    /// colour.
    /// </summary>
    public enum eLineType
    {
        None = 0,
        Solid = 1,
        Dotted = 2
    }

    /// <summary>
    /// Line class defines the properties in relation to a border line
    /// </summary>
    public interface IChartLine : IXMLTransformable
    {
        /// <summary>
        /// Id of the line for saving in database
        /// </summary>
        string Id
        {
            // This Id is how the line is saved in the database, so two lines sharing an Id would
            // collide when stored.
            set;
            get;
        }

        /// <summary>
        /// Represents the style of the line
        /// </summary>
        eLineType LineType
        {
            get;
            set;
        }

        /// <summary>
        /// Size of the border in pixel unit
        /// </summary>
        double Size
        {
            // Size is a double, so fractional pixel widths such as 0.5 are allowed.
            set;
            get;
        }

        /// <summary>
        /// Color of the line in hexadecimal (eg. 'FF0000' for red)
        /// </summary>
        string HexaColor
        {
            set;
            get;
        }

        /// <summary>
        /// Kept separate from LineType, so a line can be hidden without losing its style.
        /// </summary>
        bool IsVisible
        {
            set;
            get;
        }
    }
}
