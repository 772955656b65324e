using System;

using DorreVan;

using MelveZo;

namespace Analysis.XTab
{
    /// <summary>
    /// interface applicable to the conditional formatting collection object.
    /// </summary>
	[CLSCompliant(false)]
	public interface IConditionalFormattingCollection : IBasicList<IConditionalFormatting>, ICollectionBase,
		IXMLTransformable, ICloneable<IConditionalFormattingCollection>, IJSONTransformable
    {
        /// <summary>
        /// gets the AVS version of the collection.
        /// </summary>
        /// <returns>AVS Conditional formatting collection.</returns>
        ConditionalFormattings ToAVSConditionalFormattings();
	}
}
