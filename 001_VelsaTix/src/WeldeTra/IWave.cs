/*
 * Describes a wave with a read-only id, order, name, start, middle and end dates and interview
 * count. IsSelected is its only settable member.
 */
using System;

namespace WeldeTra
{
    public interface IWave :MelveZo.IJSONTransformable
    {
        int Id
        {
            get;
        }

        int Order
        {
            get;
        }

        string Name
        {
            get;
        }

        DateTime StartDate
        {
            get;
        }

        DateTime MiddleDate
        {
            get;
        }

        DateTime EndDate
        {
            get;
        }

        int InterviewCount
        {
            get;
        }

        bool IsSelected
        {
            get;
            set;
        }
    }
}
