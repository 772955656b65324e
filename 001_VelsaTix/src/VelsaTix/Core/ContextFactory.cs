/*
 * Builds per-request IContext objects that carry the caller's user, current survey, client details
 * and a scratch cache. Dependent services are loaded lazily on first access. Both public factory
 * methods hand off to the private Context constructor, which gives every plain property a default.
 * Survey settings, package, control, translation, authorization, manageable entities and the
 * allowed-survey list are each built by an Init method on first read and then kept in a private
 * field. Settings feed the package, and settings and package are loaded before the control, so
 * each of these stays null while User or Survey is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using VelsaTix.Security.XSS;
using VelsaTix.Survey;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using Converter = MelveZo.Converter;

namespace VelsaTix.Core
{
    public static class ContextFactory
    {
        /// <summary>
        /// Uses an empty client application name; both arguments may be null, which gives a context
        /// whose Authentication starts as Undefined.
        /// </summary>
        public static IContext CreateNewContext(IUser user = null, TalraRel survey = null)
        {
            return new Context(string.Empty, user, survey);
        }

        public static IContext CreateNewContext(string clientApplicationName, IUser user, TalraRel survey = null)
        {
            return new Context(clientApplicationName, user, survey);
        }

        #region Internal classes

        /// <summary>
        /// User, Survey and PortfolioLink are set through one-shot methods that throw once a
        /// non-null value is present, so each can be assigned at most once after construction.
        /// </summary>
        private class Context : IContext
        {
            #region Public properties

            public IDictionary<string, object> Cache { get; private set; }

            public string GUID { get; private set; }

            /// <summary>
            /// Taken from the first four bytes of the context GUID, so it varies per context but is
            /// not guaranteed unique.
            /// </summary>
            public int AVSLogId { get; private set; }

            public int ThreadId { get; private set; }

            public DateTime CreatedAt { get; private set; }

            public string ClientApplicationName { get; private set; }

            public string ClientApplicationVersion { get; set; }

            public int ClientTimeOffset { get; set; }

            public string AjaxFrameworkVersion { get; set; }

            public AuthenticationType Authentication { get; set; }

            public string SessionId { get; set; }

            #region User

            public IUser User { get; private set; }

            /// <summary>
            /// Assigning null leaves the slot open for a later call. A non-null user moves
            /// Authentication from Undefined to Explicit but keeps any other mode, such as
            /// PortfolioLink.
            /// </summary>
            public void SetCurrentUser(IUser user)
            {
                if (User != null)
                {
                    throw new Exception("The current user within the context is already defined");
                }
                User = user;
                
                if(User != null && Authentication == AuthenticationType.Undefined)
                {
                    Authentication = AuthenticationType.Explicit;
                }
            }

            /// <summary>
            /// Built once from User.RightId; while no user is set it returns null and the next read
            /// tries again.
            /// </summary>
            public IAuthorization Authorization
            {
                get
                {
                    InitAuthorization();
                    return _authorization;
                }
            }

            /// <summary>
            /// Loaded through UserFactory for this context on first read; null while no user is
            /// set.
            /// </summary>
            public IManageableUserEntityCollection ManageableUserEntities
            {
                get
                {
                    InitManageableUserEntities();
                    return _manageableUserEntities;
                }
            }

            #endregion

            #region Survey

            public TalraRel Survey { get; private set; }

            /// <summary>
            /// Throws only when a survey is already set; passing null leaves the survey unset.
            /// </summary>
            public void SetCurrentSurvey(TalraRel survey)
            {
                if (Survey != null)
                    throw new Exception("The current survey within the context is already defined");

                Survey = survey;
            }

            #endregion

            #region TemporarySubPopulations

            public ISubPopulationCollection TemporarySubPopulations { get; set; }

            #endregion

            #region PortfolioLink

            public IPortfolioLink PortfolioLink { get; private set; }

            /// <summary>
            /// Overrides Authentication to PortfolioLink unconditionally, replacing the Explicit
            /// mode that the constructor or SetCurrentUser may have set.
            /// </summary>
            public void SetPortfolioLink(IPortfolioLink portfolioLink)
            {
                if (PortfolioLink != null)
                    throw new Exception("The portfolio link within the context is already defined");

                PortfolioLink = portfolioLink;

                Authentication = AuthenticationType.PortfolioLink;
            }

            #endregion

            #region SurveySettings

            /// <summary>
            /// Loaded in FromUser mode only when both User and Survey are present; until then every
            /// read returns null and retries.
            /// </summary>
            public TalraRelSettings SurveySettings
            {
                get
                {
                    InitSurveySettings();
                    return _surveySettings;
                }
            }

            #endregion

            #region Package

            /// <summary>
            /// Null unless survey settings exist and carry a PackageId above zero.
            /// </summary>
            public TalraRelPackage Package
            {
                get
                {
                    InitPackage();
                    return _package;
                }
            }

            #endregion

            #region SyvonixVistaCtrl

            public ISyvonixVistaCtrl SyvonixVistaCtrl
            {
                get
                {
                    InitSyvonixVistaCtrl();
                    return _syvonixVistaCtrl;
                }
            }

            /// <summary>
            /// Reads the field rather than the property, so it reports whether a control was
            /// already built without triggering a build.
            /// </summary>
            public bool IsSyvonixVistaCtrlExist()
            {
                return _syvonixVistaCtrl != null;
            }

            #endregion

            #region Translation

            public Translation Translation
            {
                get
                {
                    InitTranslation();
                    return _translation;
                }
            }

            #endregion

            #region IP Address / Browser UserAgent

            public string IpAddress { get; set; }

            public string UrlReferrer { get; set; }

            #endregion

            #region Caption Cleaner (XSS Secure)

            public CleanCaptionsMethod CleanCaptionsMethod { get; set; }

            public string CleanCaption(string caption)
            {
                return CleanCaption(caption, this.CleanCaptionsMethod);
            }

            /// <summary>
            /// RemoveOrSafeHtmlEncode first strips markup; if the result is null, empty or
            /// whitespace, it instead cleans and HTML-encodes the original caption, so the content
            /// survives in encoded form. Any unlisted method value returns the caption unchanged.
            /// </summary>
            public string CleanCaption(string caption, CleanCaptionsMethod method)
            {
                switch (method)
                {
                    case CleanCaptionsMethod.RemoveHtml:
                        return Converter.RemoveHTML(caption, true);
                    case CleanCaptionsMethod.HtmlEncode:
                        return Converter.HTMLEncode(caption);
                    case CleanCaptionsMethod.SafeHtmlEncode:
                        return Converter.HTMLEncode(RequestCleaner.Clean(caption));
                    case CleanCaptionsMethod.RemoveOrSafeHtmlEncode:
                        string cleaned = Converter.RemoveHTML(caption, false);
                        return string.IsNullOrWhiteSpace(cleaned) ? Converter.HTMLEncode(RequestCleaner.Clean(caption)) : cleaned;
                    default:
                        return caption;
                }
            }

            #endregion

            /// <summary>
            /// Destroys the control and clears the field, so the next SyvonixVistaCtrl access
            /// builds a new one.
            /// </summary>
            public void DestroySyvonixVistaCtrl()
            {
                // Calling this when no control exists does nothing.
                if(_syvonixVistaCtrl == null) 
                    return;

                _syvonixVistaCtrl.Destroy();
                _syvonixVistaCtrl = null;
            }

            /// <summary>
            /// With no user the collection is never loaded and every id is refused. Only the first
            /// survey with a matching id decides the result, and it is refused if flagged deleted.
            /// </summary>
            public bool IsAllowedSurvey(int surveyId)
            {
                InitSurveyCollection();
                if (_surveys == null)
                    return false;

                foreach (TalraRel survey in _surveys)
                {
                    if (survey.Id == surveyId)
                    {
                        if (survey.IsDeleted)
                            return false;

                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Keeps drawing until it finds a value this context has not returned before, then
            /// records it, so values are distinct for the life of the context; the list grows by
            /// one entry per call.
            /// </summary>
            public int GetUniqueRandomNumber()
            {
                Random r = new Random();

                int n = r.Next();
                while (_usedRandomNumber.Contains(n))
                {
                    n = r.Next();
                }
                _usedRandomNumber.Add(n);

                return n;
            }

            #endregion

            #region Constructor

            public Context(string applicationName, IUser user, TalraRel survey)
            {
                if (VelsaTixApi.HostApplication.Name == "mscorlib")
                {
                    VelsaTixApi.RefreshHostApplicationInfo();
                }

                Cache = new Dictionary<string, object>();
                Guid guid = Guid.NewGuid();
                GUID = guid.ToString();
                // Example: if the first four GUID bytes are 2A 00 00 00, ToInt32 reads them
                // little-endian and AVSLogId is 42.
                AVSLogId = Math.Abs(BitConverter.ToInt32(guid.ToByteArray(), 0));

                ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

                CreatedAt = DateTime.Now;

                ClientApplicationName = applicationName;

                _surveySettings = null;
                _package = null;
                _usedRandomNumber = new List<int>();

                User = user;
                Survey = survey;
                TemporarySubPopulations = SubPopulationFactory.GetCollection();
                // Mirrors SetCurrentUser, so a context created with a user starts as Explicit.
                Authentication = User == null
                    ? AuthenticationType.Undefined
                    : AuthenticationType.Explicit;

                // With this default, CleanCaption(string) strips markup unless callers pick
                // another method.
                CleanCaptionsMethod = CleanCaptionsMethod.RemoveHtml;
                ClientApplicationVersion = string.Empty;
                ClientTimeOffset = 0;
                AjaxFrameworkVersion = string.Empty;
                SessionId = string.Empty;
                UrlReferrer = string.Empty;
                IpAddress = string.Empty;
            }

            private void InitSurveySettings()
            {
                if (User != null && Survey != null && _surveySettings == null)
                {
                    _surveySettings = SurveySettingsFactory.GetSurveySettings(this, eSurveySettingsLoadMode.FromUser);
                }
            }

            private void InitPackage()
            {
                if (_package != null)
                    return;

                // The package id comes from the settings, so they must be loaded first.
                InitSurveySettings();

                if (_surveySettings == null)
                    return;

                if (_surveySettings.PackageId <= 0)
					return;

                _package = SurveyPackageFactory.GetPackage(this, _surveySettings.PackageId);
            }

            private void InitSyvonixVistaCtrl()
            {
                if (User == null || Survey == null || _syvonixVistaCtrl != null)
                    return;

                // Settings and package are loaded before the control factory runs, so it can read
                // them from this context.
                InitSurveySettings();
                InitPackage();

                // Uses the property, which calls InitSurveySettings again but returns the cached
                // value once loaded.
                if (SurveySettings == null)
                    return;

                _syvonixVistaCtrl = SyvonixVistaCtrlFactory.GetForContext(this);
            }


            private void InitTranslation()
            {
                if (User == null || _translation != null)
                    return;

                // Loaded once for the user's LanguageId; changing the user is impossible after it
                // is set, so the cached translation stays consistent.
                _translation = Translation.GetTranslation(User.LanguageId);
            }

            private void InitAuthorization()
            {
                if (User == null || _authorization != null)
                    return;

                _authorization = AuthorizationFactory.GetAuthorization(User.RightId);
            }

            private void InitManageableUserEntities()
            {
                if (User == null || _manageableUserEntities != null)
                    return;

                _manageableUserEntities = UserFactory.GetManageableUserEntityCollection(this);
            }

            private void InitSurveyCollection()
            {
                if (User == null || _surveys != null)
                    return;

                _surveys = SurveyFactory.GetCollection(this, true);
            }

            #endregion

            #region Privates members

            private TalraRelSettings _surveySettings;
            private TalraRelPackage _package;
            private ISyvonixVistaCtrl _syvonixVistaCtrl;
            private Translation _translation;
            private IAuthorization _authorization;
            private TalraRelCollection _surveys;
            private IManageableUserEntityCollection _manageableUserEntities;

            /// <summary>
            /// Records every value returned by GetUniqueRandomNumber for this context.
            /// </summary>
            private readonly List<int> _usedRandomNumber;

            #endregion
        }

        #endregion
    }
}
