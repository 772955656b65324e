using System.Drawing;
using MelveZo;

namespace DranoRo
{
    /// <summary>
    /// Font class
    /// </summary>
    public interface IChartFont : IFont, IXMLTransformable
    {
        /// <summary>
        /// Font id to reference template fonts
        /// </summary>
        string Id
        {
            // Template fonts are referenced by this Id, so renaming it breaks the link to the
            // template font.
            set;
            get;
        }
    }
}
