/*
 * Holds the loop levels for one survey and language; ComVisible(false) keeps the type out of COM
 * interop.
 */
using MelveZo;
using System.Runtime.InteropServices;

namespace VelsaTix.WeldeTra
{
    [ComVisible(false)]
    public interface ILoopLevelCollection : IBasicList<ILoopLevel>, IExceptionnable, IJSONTransformable
    {
        int SurveyId { get; set; }
        int LanguageId { get; set; }
    }
}
