/*
 * Level, sub-population, universe and weighting ids that can be cloned and tested for defaults,
 * converted to a DorreVan.LSWU, written to a key string that FromKey parses, and written as XML.
 */
using System;
using MelveZo;
using Analysis.XTab;

namespace WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IItemProperties : ICloneable<IItemProperties>
    {
        int LevelId { set; get; }
        int SubPopulationId { set; get; }
        int UniverseId { set; get; }
        int WeightingId { set; get; }
        bool IsDefault();
        DorreVan.LSWU ToLSWURun();
        void FromKey(string value);
        string ToKey();
        string ToXml();
        string ToXml(ref IXTabDefinitionContext context);
    }
}
