/*
 * Replaces placeholder tokens such as "??UserId??" in text with values taken from the current
 * user, survey and task, from application settings or the clock, and, on cross-tab result pages,
 * from paging, title, question captions and header/footer strings. Each nested keyword class
 * registers one or more token spellings in its constructor, often an English and a French one.
 * Each overrides GetInterpretation to compute the replacement from the context passed in when
 * interpretation runs. Two private interpreters bundle these keywords, and callers can only reach
 * them through the static factory methods. The cross-tab interpreter first runs a default
 * interpreter over the context and then applies its own page keywords to the result.
 */
using System;
using System.Globalization;
using VelsaTix.Core;
using VelsaTix.Security;

namespace VelsaTix.Survey.Scripting
{
    /// <summary>
    /// The class is sealed, and all of its callable members are static. The nested keyword and
    /// interpreter classes are private, so outside code gets them only as IInterpreter.
    /// </summary>
    public sealed class KeywordsInterpreterFactory
    {
        #region Class-specific Methods
        /// <summary>
        /// Each call builds a new interpreter with fresh keyword instances, so callers never share
        /// keyword lists. The given context reaches every keyword through its KeywordBase
        /// constructor, and some keywords read it back as Context.
        /// </summary>
        public static IInterpreter GetDefaultInterpreter(IContext context)
        {
            return new DefaultInterpreter(context);
        }
        /// <summary>
        /// The returned interpreter builds its own default interpreter from the same context, so
        /// general keywords such as ??User?? are resolved on cross-tab pages too.
        /// </summary>
        public static IInterpreter GetXTabResultInterpreter(IContext context)
        {
            return new XTabResultInterpreter(context);
        }

        /// <summary>
        /// Derives a key by Blowfish-encrypting a fixed constant, using the argument as the
        /// encryption key. KeywordActivationLink encrypts its FTL value with the result, so any
        /// code that reads an FTL value back must derive the same key in the same way.
        /// </summary>
        public static string GetSecretKeyForActivationLink(string EncryptionKey)
        {
            const string staticKey = "YOUR_STATIC_ACTIVATION_KEY";

            // A new engine is created on each call. Encrypt takes the text first and the key
            // second, in the same argument order as the activation link call below.
            Security.Cryptography.CryptographyEngine cryptography = new Security.Cryptography.CryptographyEngine(Security.Cryptography.CryptographyEngine.AlgorithmType.BlowFish);
            return cryptography.Encrypt(staticKey, EncryptionKey);
        }
        #endregion

        #region Keyword Classes

        #region KeywordUserId Class
        /// <summary>
        /// Resolves ??UserId?? or ??UtilisateurId?? to the current user's numeric id, or to an
        /// empty string when no user is set.
        /// </summary>
        private class KeywordUserId : KeywordBase
        {
            public KeywordUserId(IContext context)
                : base(context)
            {
                Keywords.Add("??UserId??");
                Keywords.Add("??UtilisateurId??");
            }

            /// <summary>
            /// The cast throws InvalidCastException when the context is not an IEvroZoContext. A
            /// null User yields an empty string instead of an error, the same as in the other user
            /// keywords.
            /// </summary>
            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;

                if (evroZoContext.User == null)
                    return string.Empty;

                // The invariant culture is used here. The survey, group, company, right and task
                // id keywords call ToString() and so use the current culture.
                return evroZoContext.User.Id.ToString(CultureInfo.InvariantCulture);

            }
        }

        #endregion

        #region KeywordUser Class
        /// <summary>
        /// Resolves ??User?? or ??Utilisateur?? to the user's Name property as stored.
        /// </summary>
        private class KeywordUser : KeywordBase
        {
            public KeywordUser(IContext context)
                : base(context)
            {
                Keywords.Add("??User??");
                Keywords.Add("??Utilisateur??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.User == null)
                    return string.Empty;

                return evroZoContext.User.Name;

            }
        }

        #endregion

        #region KeywordSurveyId Class
        /// <summary>
        /// Resolves ??SurveyId?? or ??EtudeId?? from the context's Survey rather than its User, so
        /// it yields an empty string only when no survey is set.
        /// </summary>
        private class KeywordSurveyId : KeywordBase
        {
            public KeywordSurveyId(IContext context)
                : base(context)
            {
                Keywords.Add("??SurveyId??");
                Keywords.Add("??EtudeId??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext IEvroZoContext = (IEvroZoContext)evroZoContextBase;
                if (IEvroZoContext.Survey == null)
                    return string.Empty;

                return IEvroZoContext.Survey.Id.ToString();

            }
        }

        #endregion

        #region KeywordSurvey Class
        /// <summary>
        /// Resolves ??Survey?? or ??Etude?? to the survey's Name, or to an empty string without a
        /// survey.
        /// </summary>
        private class KeywordSurvey : KeywordBase
        {
            public KeywordSurvey(IContext context)
                : base(context)
            {
                Keywords.Add("??Survey??");
                Keywords.Add("??Etude??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext IEvroZoContext = (IEvroZoContext)evroZoContextBase;
                if (IEvroZoContext.Survey == null)
                    return string.Empty;

                return IEvroZoContext.Survey.Name;

            }
        }

        #endregion

        #region KeywordSurveyDescription Class
        /// <summary>
        /// Resolves ??SurveyDescription?? or ??DescriptionEtude?? to the survey's Description text,
        /// or to an empty string without a survey.
        /// </summary>
        private class KeywordSurveyDescription : KeywordBase
        {
            public KeywordSurveyDescription(IContext context)
                : base(context)
            {
                Keywords.Add("??SurveyDescription??");
                Keywords.Add("??DescriptionEtude??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext IEvroZoContext = (IEvroZoContext)evroZoContextBase;
                if (IEvroZoContext.Survey == null)
                    return string.Empty;

                return IEvroZoContext.Survey.Description;

            }
        }

        #endregion

        #region KeywordDate Class
        /// <summary>
        /// Resolves ??Date?? to today's local date. The context is ignored, so this keyword never
        /// depends on the user or survey.
        /// </summary>
        private class KeywordDate : KeywordBase
        {
            public KeywordDate(IContext context)
                : base(context)
            {
                Keywords.Add("??Date??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                // In a custom .NET format string, "/" is replaced by the current culture's date
                // separator. Day 5 of month 3 gives "05/03/…" under a culture whose separator is
                // "/", but "05.03.…" under one that uses ".".
                return DateTime.Now.ToString("dd/MM/yyyy");
            }
        }

        #endregion
        #region KeywordHour Class
        /// <summary>
        /// Resolves ??Hour?? or ??Heure?? to the local time on a 24-hour clock. For example, 2:07
        /// pm gives "14:07", and ":" follows the culture's time separator.
        /// </summary>
        private class KeywordHour : KeywordBase
        {
            public KeywordHour(IContext context)
                : base(context)
            {
                Keywords.Add("??Hour??");
                Keywords.Add("??Heure??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                return DateTime.Now.ToString("HH:mm");
            }
        }

        #endregion

        #region KeywordSyvonixVistaUrl Class
        /// <summary>
        /// Resolves ??SyvonixVistaUrl?? to a configured URL. The setting is read on each
        /// interpretation, so a change to AppSettings shows up in the next result.
        /// </summary>
        private class KeywordSyvonixVistaUrl : KeywordBase
        {
            public KeywordSyvonixVistaUrl(IContext context)
                : base(context)
            {
                Keywords.Add("??SyvonixVistaUrl??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {

                // This is the same setting that KeywordActivationLink uses as the base of its
                // link.
                AppSettings appSettings = AppSettings.GetInstance();

                string result = appSettings[AppSettings.eKey.UrlSyvonixVistaConnection];

                return result;

            }
        }

        #endregion

        #region KeywordVersion Class
        /// <summary>
        /// Resolves ??VersionId?? to the VerApp application setting, without touching the context.
        /// </summary>
        private class KeywordApplicationVersion : KeywordBase
        {
            public KeywordApplicationVersion(IContext context)
                : base(context)
            {
                Keywords.Add("??VersionId??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                AppSettings appSettings = AppSettings.GetInstance();

                string ver = appSettings[AppSettings.eKey.VerApp];

                return ver;
            }
        }

        #endregion



        #region KeywordEmail Class
        /// <summary>
        /// Resolves ??Email?? to the user's Email, or to an empty string when no user is set.
        /// </summary>
        private class KeywordEmail : KeywordBase
        {
            public KeywordEmail(IContext context)
                : base(context)
            {
                Keywords.Add("??Email??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if ( evroZoContext.User == null )
                    return string.Empty ;

                return evroZoContext.User.Email;

            }
        }

        #endregion

        #region KeywordLogin Class
        /// <summary>
        /// Resolves ??Login?? or ??Pseudonyme?? to the user's Login, or to an empty string when no
        /// user is set.
        /// </summary>
        private class KeywordLogin : KeywordBase
        {
            public KeywordLogin(IContext context)
                : base(context)
            {
                Keywords.Add("??Login??");
                Keywords.Add("??Pseudonyme??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if ( evroZoContext.User == null )
                    return string.Empty ;

                return evroZoContext.User.Login;

            }
        }

        #endregion

        #region KeywordUserLastConnection Class
        /// <summary>
        /// Resolves ??LastConnection?? or ??DerniereConnexion?? to the user's last connection time,
        /// which is stored as an OLE Automation date, a double counting days.
        /// </summary>
        private class KeywordUserLastConnection : KeywordBase
        {
            public KeywordUserLastConnection(IContext context)
                : base(context)
            {
                Keywords.Add("??LastConnection??");
                Keywords.Add("??DerniereConnexion??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.User == null)
                    return string.Empty;

                // FromOADate turns whole days into the date and the fraction into the time of day,
                // so 0.5 is noon on the epoch day. Values outside the OLE Automation range make
                // FromOADate throw ArgumentException.
                return DateTime.FromOADate(evroZoContext.User.DateOfLastConnexion).ToString("dd/MM/yyyy HH:mm:ss");

            }

        }

        #endregion

        #region KeywordActivationLink Class
        /// <summary>
        /// Resolves ??ActivationLink?? or ??LienDActivation?? to the configured URL with an FTL
        /// query value that carries the user id and the current time in encrypted form.
        /// </summary>
        private class KeywordActivationLink : KeywordBase
        {
            public KeywordActivationLink(IContext context)
                : base(context)
            {
                Keywords.Add("??ActivationLink??");
                Keywords.Add("??LienDActivation??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;

                // Without a user there is nothing to encrypt, so no link is produced.
                if (evroZoContext.User == null)
                    return string.Empty;


                // The key is derived again on every interpretation through the static factory
                // method, with the fixed string below as input.
                string encryptionKey = GetSecretKeyForActivationLink("YOUR_ACTIVATION_LINK_SECRET_KEY");
                Security.Cryptography.CryptographyEngine cryptography = new Security.Cryptography.CryptographyEngine(Security.Cryptography.CryptographyEngine.AlgorithmType.BlowFish);
                // The plaintext is "<user id>;<current local time as an OLE Automation date>".
                // ToString() uses the current culture, so a decimal comma is turned into a dot. Id
                // 42 at OA time 45000.25 gives "42;45000.25" whether the culture prints "45000,25"
                // or "45000.25".
                string ftlVal = evroZoContext.User.Id.ToString() + ";" + DateTime.Now.ToOADate().ToString().Replace(",", ".");
                // The same engine type and algorithm are used as in GetSecretKeyForActivationLink,
                // now with the derived key.
                string encryptedFtlValue = cryptography.Encrypt((string)ftlVal, encryptionKey);
                // URL-encoding escapes any characters in the cipher text that have a meaning
                // inside a query string, such as "+", "/", "=" or "&", before the text is
                // appended.
                encryptedFtlValue = System.Web.HttpUtility.UrlEncode(encryptedFtlValue);

                AppSettings appSettings = AppSettings.GetInstance();
                // "?FTL=" is appended directly to the setting, so the configured URL is expected
                // to carry no query string of its own.
                string result = appSettings[AppSettings.eKey.UrlSyvonixVistaConnection] + "?FTL=" + encryptedFtlValue;

                return result;

            }

        }

        #endregion

        #region KeywordGroupId Class
        /// <summary>
        /// Resolves ??GroupId?? or ??GroupeId?? to the user's GroupId number, or to an empty string
        /// when no user is set.
        /// </summary>
        private class KeywordGroupId : KeywordBase
        {
            public KeywordGroupId(IContext context)
                : base(context)
            {
                Keywords.Add("??GroupId??");
                Keywords.Add("??GroupeId??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if (evroZoContext.User == null)
                    return string.Empty ;

                return evroZoContext.User.GroupId.ToString() ;

            }

        }

        #endregion

        #region KeywordGroup Class
        /// <summary>
        /// Resolves ??Group?? or ??Groupe?? to the name of the user's group, looked up on each
        /// call.
        /// </summary>
        private class KeywordGroup : KeywordBase
        {
            public KeywordGroup(IContext context)
                : base(context)
            {
                Keywords.Add("??Group??");
                Keywords.Add("??Groupe??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if (evroZoContext.User == null)
                    return string.Empty ;

                // The lookup uses Context, the IContext given at construction, not the context
                // being interpreted. Only the group id comes from the current user.
                User.IGroup group = User.GroupFactory.GetGroup(Context, evroZoContext.User.GroupId);

                return group.Name;

            }

        }

        #endregion

        #region KeywordCompanyId Class
        /// <summary>
        /// Resolves ??CompanyId?? or ??SocieteId?? to the user's CompanyId number, or to an empty
        /// string when no user is set.
        /// </summary>
        private class KeywordCompanyId : KeywordBase
        {
            public KeywordCompanyId(IContext context)
                : base(context)
            {
                Keywords.Add("??CompanyId??");
                Keywords.Add("??SocieteId??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if (evroZoContext.User == null)
                    return string.Empty ;

                return evroZoContext.User.CompanyId.ToString() ;

            }

        }

        #endregion

        #region KeywordCompany Class
        /// <summary>
        /// Resolves ??Company?? or ??Societe?? to the company name by building a Company object
        /// from the construction-time Context and the user's CompanyId.
        /// </summary>
        private class KeywordCompany : KeywordBase
        {
            public KeywordCompany(IContext context)
                : base(context)
            {
                Keywords.Add("??Company??");
                Keywords.Add("??Societe??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if (evroZoContext.User == null)
                    return string.Empty ;

                User.Company group = new User.Company(Context, evroZoContext.User.CompanyId);

                return group.Name;

            }

        }

        #endregion

        #region KeywordRight Class
        /// <summary>
        /// Resolves ??Right?? or ??Autorisation?? to the name of the user's right, which is loaded
        /// through a new Right object on each call.
        /// </summary>
        private class KeywordRight : KeywordBase
        {
            public KeywordRight(IContext context)
                : base(context)
            {
                Keywords.Add("??Right??");
                Keywords.Add("??Autorisation??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if (evroZoContext.User == null)
                    return string.Empty ;

                User.Right right = new User.Right(Context, evroZoContext.User.RightId);

                return right.Name;
            }

        }

        #endregion

        #region KeywordRightId Class
        /// <summary>
        /// Resolves ??RightId?? or ??AutorisationId?? to the user's RightId number, or to an empty
        /// string when no user is set.
        /// </summary>
        private class KeywordRightId : KeywordBase
        {
            public KeywordRightId(IContext context)
                : base(context)
            {
                Keywords.Add("??RightId??");
                Keywords.Add("??AutorisationId??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase ;
                if (evroZoContext.User == null)
                    return string.Empty ;
                return evroZoContext.User.RightId.ToString() ;

            }
        }

        #endregion

        #region KeywordTaskId Class
        /// <summary>
        /// Task keywords use a "Task:" or "Tache:" prefix inside the token and read the context's
        /// Task instead of its User. A null Task yields an empty string.
        /// </summary>
        private class KeywordTaskId : KeywordBase
        {
            public KeywordTaskId(IContext context)
                : base(context)
            {
                Keywords.Add("??Task:Id??");
                Keywords.Add("??Tache:Id??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.Task == null)
                    return string.Empty;
                return evroZoContext.Task.Id.ToString();

            }
        }

        #endregion

        #region KeywordTaskName Class
        /// <summary>
        /// Resolves ??Task:Name?? or ??Tache:Nom?? to the task's Name, passed through ToString().
        /// </summary>
        private class KeywordTaskName : KeywordBase
        {
            public KeywordTaskName(IContext context)
                : base(context)
            {
                Keywords.Add("??Task:Name??");
                Keywords.Add("??Tache:Nom??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.Task == null)
                    return string.Empty;
                return evroZoContext.Task.Name.ToString();

            }
        }

        #endregion

        #region KeywordTaskStart Class
        /// <summary>
        /// Resolves ??Task:Begin?? or ??Tache:Debut?? to the report's start time. Both Task and its
        /// Report must be set, or the result is an empty string.
        /// </summary>
        private class KeywordTaskStartAt : KeywordBase
        {
            public KeywordTaskStartAt(IContext context)
                : base(context)
            {
                Keywords.Add("??Task:Begin??");
                Keywords.Add("??Tache:Debut??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.Task == null)
                    return string.Empty;
                if (evroZoContext.Task.Report == null)
                    return string.Empty;

                // "/" and ":" in the format take the current culture's date and time separators.
                return evroZoContext.Task.Report.StartedAt.ToString("dd/MM/yyyy HH:mm:ss");

            }
        }

        #endregion

        #region KeywordTaskFinish Class
        /// <summary>
        /// Resolves ??Task:End?? or ??Tache:Fin?? to the report's finish time, in the same format
        /// and with the same empty-string rules as the start keyword.
        /// </summary>
        private class KeywordTaskFinishAt : KeywordBase
        {
            public KeywordTaskFinishAt(IContext context)
                : base(context)
            {
                Keywords.Add("??Task:End??");
                Keywords.Add("??Tache:Fin??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.Task == null)
                    return string.Empty;
                if (evroZoContext.Task.Report == null)
                    return string.Empty;
                return evroZoContext.Task.Report.FinishAt.ToString("dd/MM/yyyy HH:mm:ss");

            }
        }

        #endregion

        #region KeywordTaskDuration Class
        /// <summary>
        /// Resolves ??Task:Time?? or ??Tache:Temps?? to the report's Duration, scaled into a
        /// readable unit.
        /// </summary>
        private class KeywordTaskDuration : KeywordBase
        {
            public KeywordTaskDuration(IContext context)
                : base(context)
            {
                Keywords.Add("??Task:Time??");
                Keywords.Add("??Tache:Temps??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContext evroZoContext = (IEvroZoContext)evroZoContextBase;
                if (evroZoContext.Task == null)
                    return string.Empty;
                if (evroZoContext.Task.Report == null)
                    return string.Empty;

                // Duration is treated as milliseconds. Values below 1000 stay in "ms", values
                // below 60000 become seconds, and anything larger becomes minutes, since there is
                // no hour unit.
                double duration = evroZoContext.Task.Report.Duration;
                string unitString = "ms";

                // Worked values: 850 gives "850ms", 2500 gives "2.5s", 59999 gives "59.999s",
                // 60000 gives "1min" and 90000 gives "1.5min". The fraction is printed in full,
                // without rounding.
                if (duration >= 1000)
                {
                    if (duration >= (60 * 1000))
                    {
                        duration = duration / (60 * 1000);
                        unitString = "min";
                    }
                    else
                    {
                        duration = duration / 1000;
                        unitString = "s";
                    }
                }

                // The invariant culture keeps "." as the decimal separator in every locale, so the
                // output never reads "2,5s".
                return duration.ToString(CultureInfo.InvariantCulture) + unitString;

            }
        }

        #endregion

        #region DefaultInterpreter Class
        /// <summary>
        /// Interpreter holding every general keyword. Keywords that read the user, survey or task
        /// cast the context to IEvroZoContext, so the context passed in must implement
        /// it.
        /// </summary>
        private class DefaultInterpreter : InterpreterBase
        {
            private readonly IContext _context;
            /// <summary>
            /// Every keyword receives the same IContext, which the group, company and right lookups
            /// later use as Context.
            /// </summary>
            public DefaultInterpreter(IContext context)
            {
                _context = context;

                KeywordsList.Add(new KeywordSyvonixVistaUrl(context));

                KeywordsList.Add(new KeywordApplicationVersion(context));

                KeywordsList.Add(new KeywordUserId(context));

                KeywordsList.Add(new KeywordUser(context));

                KeywordsList.Add(new KeywordEmail(context));

                KeywordsList.Add(new KeywordLogin(context));

                KeywordsList.Add(new KeywordUserLastConnection(context));

                KeywordsList.Add(new KeywordActivationLink(context));

                KeywordsList.Add(new KeywordGroupId(context));

                KeywordsList.Add(new KeywordGroup(context));

                KeywordsList.Add(new KeywordCompanyId(context));

                KeywordsList.Add(new KeywordCompany(context));

                KeywordsList.Add(new KeywordCompanyId(context));

                KeywordsList.Add(new KeywordCompany(context));

                KeywordsList.Add(new KeywordRightId(context));

                KeywordsList.Add(new KeywordRight(context));

                KeywordsList.Add(new KeywordSurveyId(context));

                KeywordsList.Add(new KeywordSurvey(context));

                KeywordsList.Add(new KeywordSurveyDescription(context));

                KeywordsList.Add(new KeywordDate(context));

                KeywordsList.Add(new KeywordHour(context));

                KeywordsList.Add(new KeywordTaskId(context));

                KeywordsList.Add(new KeywordTaskName(context));

                KeywordsList.Add(new KeywordTaskStartAt(context));

                KeywordsList.Add(new KeywordTaskFinishAt(context));

                KeywordsList.Add(new KeywordTaskDuration(context));
            }
        }

        #endregion

        #region XTabResultInterpreter Class
        /// <summary>
        /// Interpreter for cross-tab result pages. Its keyword classes cast the context to
        /// IXTabResultEvroZoContext, so it must only be given contexts of that type or
        /// the cast throws InvalidCastException.
        /// </summary>
        private class XTabResultInterpreter : InterpreterBase
        {
            /// <summary>
            /// This default interpreter belongs to this cross-tab interpreter alone. It is created
            /// in the constructor, so it is ready before Interpret can be called.
            /// </summary>
            private IInterpreter m_MyDefaultInterpreter;

            public XTabResultInterpreter(IContext context)
            {
                // The context is not kept here. The default interpreter and each page keyword hold
                // it instead.
                m_MyDefaultInterpreter = KeywordsInterpreterFactory.GetDefaultInterpreter(context);
                
                KeywordsList.Add(new KeywordPage(context));

                KeywordsList.Add(new KeywordPages(context));

                KeywordsList.Add(new KeywordTitle(context));

                KeywordsList.Add(new KeywordQuestionInRow(context));

                KeywordsList.Add(new KeywordQuestionInColumn(context));

                KeywordsList.Add(new KeywordHeaderLeft(context));

                KeywordsList.Add(new KeywordHeaderCenter(context));

                KeywordsList.Add(new KeywordHeaderRight(context));

                KeywordsList.Add(new KeywordFooterLeft(context));

                KeywordsList.Add(new KeywordFooterCenter(context));

                KeywordsList.Add(new KeywordFooterRight(context));

            }

            /// <summary>
            /// The general keywords are resolved first. The context returned by that pass is what
            /// the cross-tab keywords then see, so it must still be an IXTabResultEvroZoContext for
            /// their casts to succeed.
            /// </summary>
            public override IEvroZoContextBase Interpret(IEvroZoContextBase evroZoContextBase)
            {
                IEvroZoContextBase result = m_MyDefaultInterpreter.Interpret(evroZoContextBase);

                return base.Interpret(result);
            }

        }

        #endregion

        #region KeywordPage Class
        /// <summary>
        /// Resolves ??Page?? to the current page number of the cross-tab result, formatted with the
        /// current culture.
        /// </summary>
        private class KeywordPage : KeywordBase
        {
            public KeywordPage(IContext context)
                : base(context)
            {
                Keywords.Add("??Page??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase;

                return evroZoContext.CurrentPage.ToString();

            }

        }

        #endregion

        #region KeywordPages Class
        /// <summary>
        /// Resolves ??Pages?? to the total page count, which is usually paired with ??Page?? as in
        /// "page 2 of 5".
        /// </summary>
        private class KeywordPages : KeywordBase
        {
            public KeywordPages(IContext context)
                : base(context)
            {
                Keywords.Add("??Pages??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase;

                return evroZoContext.PagesCount.ToString();

            }

        }

        #endregion

        #region KeywordTitle Class
        /// <summary>
        /// Resolves ??Title?? to the result's Title string as stored.
        /// </summary>
        private class KeywordTitle : KeywordBase
        {
            public KeywordTitle(IContext context)
                : base(context)
            {
                Keywords.Add("??Title??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase;

                return evroZoContext.Title;

            }

        }

        #endregion

        #region KeywordQuestionInRow Class
        /// <summary>
        /// Resolves ??R?? to the caption of the question shown in rows. A null CaptionOfQuestion
        /// throws NullReferenceException, since nothing guards it here.
        /// </summary>
        private class KeywordQuestionInRow : KeywordBase
        {
            public KeywordQuestionInRow(IContext context)
                : base(context)
            {
                Keywords.Add("??R??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase;

                return evroZoContext.CaptionOfQuestion.Row;

            }

        }

        #endregion

        #region KeywordQuestionInColumn Class
        /// <summary>
        /// Resolves ??C?? to the caption of the question shown in columns, read from the same
        /// CaptionOfQuestion object as ??R??.
        /// </summary>
        private class KeywordQuestionInColumn : KeywordBase
        {
            public KeywordQuestionInColumn(IContext context)
                : base(context)
            {
                Keywords.Add("??C??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase;

                return evroZoContext.CaptionOfQuestion.Column;

            }

        }

        #endregion

        #region KeywordHeaderLeft Class
        /// <summary>
        /// Resolves ??HL?? to the left header text. The header keywords read Headers.Headers, and
        /// the footer keywords read Headers.Footers.
        /// </summary>
        private class KeywordHeaderLeft : KeywordBase
        {
            public KeywordHeaderLeft(IContext context)
                : base(context)
            {
                Keywords.Add("??HL??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase ;

                return evroZoContext.Headers.Headers.Left ;

            }

        }

        #endregion

        #region KeywordHeaderCenter Class
        /// <summary>
        /// Resolves ??HC?? to the centre header text.
        /// </summary>
        private class KeywordHeaderCenter : KeywordBase
        {
            public KeywordHeaderCenter(IContext context)
                : base(context)
            {
                Keywords.Add("??HC??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase ;

                return evroZoContext.Headers.Headers.Center ;

            }

        }

        #endregion

        #region KeywordHeaderRight Class
        /// <summary>
        /// Resolves ??HR?? to the right header text.
        /// </summary>
        private class KeywordHeaderRight : KeywordBase
        {
            public KeywordHeaderRight(IContext context)
                : base(context)
            {
                Keywords.Add("??HR??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase ;

                return evroZoContext.Headers.Headers.Right ;

            }

        }

        #endregion

        #region KeywordFooterLeft Class
        /// <summary>
        /// Resolves ??FL?? to the left footer text.
        /// </summary>
        private class KeywordFooterLeft : KeywordBase
        {
            public KeywordFooterLeft(IContext context)
                : base(context)
            {
                Keywords.Add("??FL??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase ;

                return evroZoContext.Headers.Footers.Left ;

            }

        }

        #endregion

        #region KeywordFooterCenter Class
        /// <summary>
        /// Resolves ??FC?? to the centre footer text.
        /// </summary>
        private class KeywordFooterCenter : KeywordBase
        {
            public KeywordFooterCenter(IContext context)
                : base(context)
            {
                Keywords.Add("??FC??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase ;

                return evroZoContext.Headers.Footers.Center ;

            }

        }

        #endregion

        #region KeywordFooterRight Class
        /// <summary>
        /// Resolves ??FR?? to the right footer text.
        /// </summary>
        private class KeywordFooterRight : KeywordBase
        {
            public KeywordFooterRight(IContext context)
                : base(context)
            {
                Keywords.Add("??FR??");
            }

            protected override string GetInterpretation(IEvroZoContextBase evroZoContextBase)
            {
                VelsaTix.Analysis.XTab.IXTabResultEvroZoContext evroZoContext = (VelsaTix.Analysis.XTab.IXTabResultEvroZoContext)evroZoContextBase ;

                return evroZoContext.Headers.Footers.Right ;

            }

        }

        #endregion

        #endregion
    }
}
