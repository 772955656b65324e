/*
 * Defines the filter kinds an activity query can use and the contract for building such a query: a
 * title, a tab style, and filters keyed by kind. Values are added as int, string or DateTime and
 * read back as a dictionary of lists, so one kind can hold several values.
 */
using System;
using System.Collections.Generic;
using VelsaTix.Core;
using VelsaTix.Layout;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    public enum ActivityFilter
    {
        Users                       = 1,
        UserGroups                  = 2,
        Companies                   = 3,
        Surveys                     = 4,
        Actions                     = 5,
        Applications                = 6,
        AVSServers                  = 7,
        WebServers                  = 8,
        ErrorCodes                  = 9,
        /// <summary>
        /// DateMin and DateMax start at 201, apart from the id-style kinds 1 to 9, which
        /// ActivityPossibleFiltersListType copies by cast.
        /// </summary>
        DateMin                     = 201,
        DateMax                     = 202,
    }

    public interface IActivityDefinitionBase : IExceptionnable
    {
        string                      Title { get; set; }
        ITabStyle                   TabStyle { get; set; }

        void                        UseFilter(ActivityFilter filter);

        bool                        AddFilter(ActivityFilter filter, int value);
        bool                        AddFilter(ActivityFilter filter, string value);
        bool                        AddFilter(ActivityFilter filter, DateTime value);

        void                        RemoveFilter(ActivityFilter filter);
        void                        RemoveAllFilters();

        IDictionary<ActivityFilter, IList<object>> GetFilters();
    }
}
