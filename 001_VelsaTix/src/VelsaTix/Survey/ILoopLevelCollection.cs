/*
 * Declares an enumerable list of loop levels that is bound to a survey id and a language id and
 * can be converted to JSON.
 */
using VelsaTix.Core;

namespace VelsaTix.Survey
{
    public interface ILoopLevelCollection : IBasicList<ILoopLevel>, ICollectionBase, IExceptionnable, IJSONTransformable, System.Collections.Generic.IEnumerable<ILoopLevel>
    {
        int SurveyId { get; set; }
        int LanguageId { get; set; }
    }
}
