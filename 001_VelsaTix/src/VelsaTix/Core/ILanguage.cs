/*
 * Stored language record: number separators, right-to-left and disabled flags, a two-letter ISO
 * code and an LCID setter, plus exception, Md5 and save support.
 */
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Core
{
    public interface ILanguage : IExceptionnable, IMd5, IDbObject, IJSONTransformable
    {
        string DecimalSymbol { get; set; }
        
        bool IsDisabled { get; set; }
        
        bool IsRightToLeft { get; set; }
        
        void SetLcid(int lcid);

        string ThousandSeparator { get; set; }
        
        string TwoISOLetter { get; set; }

        bool IsTranslated { get; set; }
    }
}
