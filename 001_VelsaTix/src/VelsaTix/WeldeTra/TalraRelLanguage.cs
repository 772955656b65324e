/*
 * A language with an id, name, abbreviation and visibility flag, serialisable to XML and JSON.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface TalraRelLanguage : IXMLTransformable, IJSONTransformable
    {
        int Id { get; set; }
        string Name { get; set; }
        string Abbreviation { get; set; }
        bool Visible { get; set; }
    }
}
