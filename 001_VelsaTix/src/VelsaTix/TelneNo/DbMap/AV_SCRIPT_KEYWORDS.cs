/*
 * Names the AV_ScriptKeyWords table. Its columns are a caption, a language id, a KeyWordInsertion
 * column, a tooltip translation key, a type and a version.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SCRIPT_KEYWORDS
	{
		public const string TABLE_NAME = "AV_ScriptKeyWords";
		public const string ID = "KeyWordId";
		public const string NAME = "KeyWordCaption";
		public const string LANGUAGE_ID = "LanguageId";
		public const string KEYWORD = "KeyWordInsertion";
		public const string TOOLTIP_TRANSLATION_KEY = "ToolTipTranslationKey";
		public const string TYPE = "KeyWordType";
		public const string VERSION = "KeyWordVersion";
	}
}
