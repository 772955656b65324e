/*
 * Font settings that can be cloned, tested for defaults, converted to a DorreVan.Formatting and
 * written as XML.
 */
using System;
using MelveZo;

namespace WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IItemFormatting : IFont, ICloneable<IItemFormatting>
    {
        bool IsDefault();
        DorreVan.Formatting ToAVSFormatting();
        string ToXml();
    }
}
