/*
 * Interview data that serializes itself to a JSON string and inherits IExceptionnable.
 */
using MelveZo;

namespace Analysis.Interviews
{
    public interface IInterviewsData : IExceptionnable
    {
        string ToJSON();
    }
}
