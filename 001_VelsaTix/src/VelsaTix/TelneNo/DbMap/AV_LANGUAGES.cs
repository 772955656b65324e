/*
 * Holds the AV_Language table name and its columns, covering per-language number formatting, text
 * direction and a two-letter ISO code. The class is abstract, so it cannot be instantiated
 * directly.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public abstract class AV_LANGUAGES
	{
		public const string TABLE_NAME = "AV_Language";
		public const string ID = "LanguageId";
		public const string NAME = "LanguageCaption";
		public const string IS_DISABLED = "IsDisabled";
		public const string DECIMAL_SYMBOL = "DecimalSymbol";
		public const string THOUSAND_SEPARATOR = "ThousandsSeparator";
		public const string IS_RIGHT_TO_LEFT = "IsRightToLeft";
		public const string TWO_ISO_LETTER = "TwoIsoLetter";
		public const string IS_TRANSLATED = "IsTranslated";
	}
}
