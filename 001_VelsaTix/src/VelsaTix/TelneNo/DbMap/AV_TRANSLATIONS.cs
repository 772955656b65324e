/*
 * Names the AV_Translation table, with key and caption columns plus group, version, language id,
 * customization flag and plug-in id columns. The class is abstract, so it cannot be instantiated
 * directly.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public abstract class AV_TRANSLATIONS
	{
		public const string TABLE_NAME = "AV_Translation";
		public const string KEY = "TranslationKey";
		public const string VALUE = "TranslationCaption";
		public const string GROUP = "TranslationGroupId";
		public const string VERSION = "TranslationVersion";
		public const string LANGUAGE_ID = "LanguageId";
		public const string IS_CUSTOMIZED = "IsCustomized";
		public const string PLUGIN_ID = "PlugInId";
	}
}
