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
    /// Lifecycle of one logged activity record; once IsClosed is true the record is finished.
    /// </summary>
    public interface IActivityEvent : IExceptionnable
    {
        int                         Id { get; }

        bool                        UpdateSurvey();
        bool                        UpdateAuthUser();
        bool                        UpdateEntity(string entityType, int entityId);
        bool                        UpdateResponseMeta(string responseMeta);
        /// <summary>
        /// Close takes the final error code and may replace the response metadata; the default is
        /// an empty string.
        /// </summary>
        bool                        Close(int errorCode, string responseMeta = "");

        bool                        IsClosed { get; }
    }
}
