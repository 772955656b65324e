/*
 * Interview data that can be rendered as a JSON string.
 */
using MelveZo;

namespace VelsaTix.Analysis.Interviews
{
    public interface IInterviewsData: IExceptionnable
    {
        string ToJSON();
    }
}
