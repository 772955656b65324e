using System.Collections.Generic;
using VelsaTix.Core;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    /// <summary>
    /// Adds grouping and metric choice to the shared filter set.
    /// </summary>
    public interface IActivityStatsDefinition : IActivityDefinitionBase, IExceptionnable
    {
        ActivityStatsGroupBy        GroupBy { get; set; }

        void                        AddMetric(ActivityStatsMetric metric);
        /// <summary>
        /// AddAllMetrics sets every ActivityStatsMetric at once.
        /// </summary>
        void                        AddAllMetrics();

        void                        RemoveMetric(ActivityStatsMetric metric);
        void                        RemoveAllMetrics();

        IList<ActivityStatsMetric>  GetMetrics();
    }
}
