/*
 * An extended list of translations with a lookup by language id that returns an existing
 * translation or a new one.
 */
using MelveZo;

namespace VelsaTix.DalnoVia
{
    #region IMailTemplateTranslationCollection
    public interface IMailTemplateTranslationCollection : IExtendedList<IMailTemplateTranslation, IMailTemplateTranslationCollection>
    {
        IMailTemplateTranslation GetOrCreateTranslation(int languageId);
    }
    #endregion
}
