/*
 * Generate returns whether it succeeded, and the response and page counts are read through
 * properties.
 */
using MelveZo;

namespace VelsaTix.Analysis.OpenEnded
{
    public interface IOpenEndedGenerator : IExceptionnable
    {
        bool Generate();

        int ResponseCount { get; }

        int PageCount { get; }
    }
}
