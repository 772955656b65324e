/*
 * The outcome of one run: the task, start and finish times, a long Duration and an eTaskStatus.
 */
using System;
using VelsaTix.SyneTro;
using MelveZo;

namespace VelsaTix.SyneTro
{
    public interface ITaskReport : IExceptionnable
    {
        [System.CLSCompliant(false)] ITask Task { get; }
        DateTime StartedAt { get; }
        DateTime FinishAt { get; }
        long Duration { get; }
        eTaskStatus Status { get; }
    }
}
