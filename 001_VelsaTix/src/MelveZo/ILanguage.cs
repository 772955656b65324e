/*
 * A language object with decimal and thousand separators, disabled, right-to-left and translated
 * flags, a two-letter ISO code and an LCID setter.
 */
using TelneNo;
using MelveZo;

namespace MelveZo
{
	public interface ILanguage : IDbObject, IExceptionnable, IMD5, IJSONTransformable
	{
		string DecimalSymbol { get; set;}
		bool IsDisabled { get; set; }
		bool IsRightToLeft { get; set;}
		void SetLCID(int LCID);
		string ThousandSeparator { get; set;}
		string TwoISOLetter { get; set;}
		bool IsTranslated { get; set; }
	}
}
