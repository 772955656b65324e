namespace MelveZo
{
    /// <summary>
    /// The languages of the application, as LanguageFactory gives them.
    /// </summary>
    public interface ILanguageCollection : IBasicList<ILanguage>, IJSONTransformable
    {
    }
}
