/*
 * Describes the choices available for each activity filter kind. Users, user groups and companies
 * are user entities; surveys, servers and error codes are id and name items with a deleted flag;
 * applications are plain strings. ToJSON with a list of kinds lets a caller serialize only some
 * lists.
 */
using System.Collections.Generic;
using VelsaTix.Core;
using VelsaTix.User;

/*
 * WARNING!!
 * 
 * You should be extremely careful when changing the SDK version because all SDK versions in all shared code projects MUST be the same
 * 
 */

namespace VelsaTix.Activity
{
    public interface IActivityPossibleFilterItem : IJSONTransformable
    {
        int                         Id { get; }
        string                      Name { get; }
        bool                        IsDeleted { get; }
    }

    /// <summary>
    /// Each value is cast from ActivityFilter, so a plain cast converts between them. For example,
    /// (ActivityFilter)ActivityPossibleFiltersListType.Surveys gives ActivityFilter.Surveys, value
    /// 4. Actions, DateMin and DateMax have no list.
    /// </summary>
    public enum ActivityPossibleFiltersListType
    {
        Users       = (int)ActivityFilter.Users,
        UserGroups  = (int)ActivityFilter.UserGroups,
        Companies   = (int)ActivityFilter.Companies,
        Surveys     = (int)ActivityFilter.Surveys,
        Applications = (int)ActivityFilter.Applications,
        AVSServers  = (int)ActivityFilter.AVSServers,
        WebServers  = (int)ActivityFilter.WebServers,
        ErrorCodes  = (int)ActivityFilter.ErrorCodes,
    }

    public interface IActivityPossibleFilters : IJSONTransformable
    {
        IList<IUserEntity>           Users { get; }
        IList<IUserEntity>           UserGroups { get; }
        IList<IUserEntity>           Companies { get; }
        IList<IActivityPossibleFilterItem>        Surveys { get; }
        IList<IActivityPossibleFilterItem>        AVSServers { get; }
        IList<IActivityPossibleFilterItem>        WebServers { get; }
        IList<string>                Applications { get; }
        IList<IActivityPossibleFilterItem>        ErrorCodes { get; }

        string                      ToJSON(IList<ActivityPossibleFiltersListType> lists);
    }
}
