/*
 * Exposes the most recent exception an implementing object recorded.
 */
using System;

namespace VelsaTix.Core
{
    public interface IExceptionnable
    {
        Exception LastException
        {
            get;
        }
    }
}
