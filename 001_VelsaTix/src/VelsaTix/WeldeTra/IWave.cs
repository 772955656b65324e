/*
 * A wave with a read-only id, order, name, three dates and an interview count; only IsSelected is
 * settable.
 */
using System;

using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface IWave :  IJSONTransformable
    {
        int Id { get; }

        int Order { get; }

        string Name { get; }

        DateTime StartDate { get; }

        DateTime MiddleDate { get; }

        DateTime EndDate { get; }

        int InterviewCount { get; }

        bool IsSelected { get; set; }
    }
}
