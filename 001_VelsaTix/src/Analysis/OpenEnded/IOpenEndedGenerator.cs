/*
 * Generator contract: Generate reports its outcome as a bool and exposes response and page counts.
 */
using MelveZo;

namespace Analysis.OpenEnded
{
    public interface IOpenEndedGenerator : IExceptionnable
    {
        bool Generate();

        int ResponseCount { get; }

        int PageCount { get; }
    }
}
