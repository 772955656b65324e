/*
 * Parameterless exception with a fixed message saying the chart engine is deprecated.
 */
using System;

namespace VelsaTix.Exceptions
{
    public class DeprecatedChartEngineException : Exception
    {
        public DeprecatedChartEngineException():base(string.Format("The chart engine has been deprecated"))
        {
        }
    }
}
