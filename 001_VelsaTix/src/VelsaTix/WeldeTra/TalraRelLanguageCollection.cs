/*
 * The list of languages, with a lookup by language id.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface TalraRelLanguageCollection : IBasicList<TalraRelLanguage>, IXMLTransformable, IJSONTransformable, IExceptionnable
    {
        TalraRelLanguage GetById(int languageId);
    }
}
