using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using System;
using System.Collections.Generic;

namespace VelsaTix.Core
{
    /// <summary>
    /// Defines a simple way for accessing the current context
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// Identifies this context instance, separately from SessionId.
        /// </summary>
        string GUID { get; }

        /// <summary>
        /// Log information
        /// </summary>
        int AVSLogId { get; }
        
        int ThreadId { get; }
        DateTime CreatedAt { get; }
        string ClientApplicationName { get; }
        string ClientApplicationVersion { get; set; }
        /// <summary>
        /// Offset of the client clock, used to turn server times into client local time.
        /// </summary>
        int ClientTimeOffset { get; set; }
        string AjaxFrameworkVersion { get; set; }
        AuthenticationType Authentication { get; set; }
        string SessionId { get; set; }

        #region User related

        /// <summary>
        /// Read-only here; replace the user only through SetCurrentUser so that anything derived
        /// from the user is updated together.
        /// </summary>
        IUser User { get; }
        void SetCurrentUser(IUser user);

        IAuthorization Authorization { get; }

        IManageableUserEntityCollection ManageableUserEntities { get; }        

        #endregion

        #region Survey related

        /// <summary>
        /// Set through SetCurrentSurvey, for the same reason as User.
        /// </summary>
        TalraRel Survey { get; }
        void SetCurrentSurvey(TalraRel survey);
        /// <summary>
        /// Sub-populations that live only for this context and are not stored.
        /// </summary>
        ISubPopulationCollection TemporarySubPopulations { get; set; }

        IPortfolioLink PortfolioLink { get;}
        void SetPortfolioLink(IPortfolioLink portfolioLink);


        /// <summary>
        /// Gets the current Survey settings.
        /// </summary>
        TalraRelSettings SurveySettings { get; }

        #endregion

        TalraRelPackage Package { get; }

        /// <summary>
        /// Reading this may create the native control; call IsSyvonixVistaCtrlExist first to check
        /// without creating one.
        /// </summary>
        ISyvonixVistaCtrl SyvonixVistaCtrl { get; }

        bool IsSyvonixVistaCtrlExist();

        /// <summary>
        /// Translation Provider
        /// </summary>
        Translation Translation { get; }
        
        /// <summary>
        ///Gets the User IP cached.
        /// </summary>
        string IpAddress { get; set; }

        string UrlReferrer { get; set; }

        /// <summary>
        /// The default method used by the one-argument CleanCaption.
        /// </summary>
        CleanCaptionsMethod CleanCaptionsMethod { get; set; }

        string CleanCaption(string caption);

        string CleanCaption(string caption, CleanCaptionsMethod method);

        /// <summary>
        /// Destroys all instance(s) of SyvonixVistaCtrl.
        /// </summary>
        void DestroySyvonixVistaCtrl();

        /// <summary>
        /// Checks if current user is allowed to access current survey.
        /// </summary>
        /// <param name="surveyId">Survey Id</param>
        /// <returns>True is allowed, False otherwise.</returns>
        bool IsAllowedSurvey(int surveyId);

        /// <summary>
        /// Gets a random number that is unique within the context
        /// </summary>
        int GetUniqueRandomNumber();
     
        /// <summary>
        /// A per-context store shared by every caller that holds this context, so choose keys that
        /// cannot collide.
        /// </summary>
        IDictionary<string, Object> Cache { get; }
    }

    /// <summary>
    /// How the current request was authenticated; Undefined means no authentication has been
    /// resolved yet.
    /// </summary>
    public enum AuthenticationType
    {
        Undefined,
        Explicit,
        AuthenticityToken,
        PortfolioLink,
        PortfolioToken,
        PortfolioItemToken
    }

    /// <summary>
    /// Ways to make captions fit for HTML output; None returns the caption as it is.
    /// </summary>
    public enum CleanCaptionsMethod
    {
        None,
        RemoveHtml,
        HtmlEncode,
        SafeHtmlEncode,
        RemoveOrSafeHtmlEncode
    }
}
