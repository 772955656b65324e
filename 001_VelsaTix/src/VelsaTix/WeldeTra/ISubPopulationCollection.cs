/*
 * A list of sub-populations, with an adaptor-based ToJSON alongside the verbosable JSON form.
 */
using MelveZo;
using VelsaTix.EvroZo;

namespace VelsaTix.WeldeTra
{
    public interface ISubPopulationCollection : IBasicList<ISubPopulation>, IXMLTransformable, IJSONTransformableVerbosable
    {
        string ToJSON(VelsaTix.EvroZo.ISyvonixScriptAdapator adaptor);
    }
}
