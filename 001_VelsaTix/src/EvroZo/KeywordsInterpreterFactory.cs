/*
 * Replaces ??-delimited tokens in text with values taken from a context, using two interpreters
 * that are created on first use and then shared. Each keyword class registers one or more token
 * spellings in its constructor and computes its text in GetInterpretation. That text comes from
 * the user, survey or task in an ISyvonixVistaContext, from application settings or from the local
 * clock. The cross-tab interpreter first passes the context through the default interpreter and
 * then applies its own page, title, caption, header and footer keywords. Activation links combine
 * a derived Blowfish key with the user id and a timestamp.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

using MelveZo;
using Analysis.XTab;
using EvroZo;

namespace EvroZo
{
    /// <summary>
    /// Only the static getters and GetSecretKeyForActivationLink do any work; an instance of this
    /// class holds no state.
    /// </summary>
    public sealed class KeywordsInterpreterFactory
    {
        /// <summary>
        /// The interpreter is built on the first call and cached in s_defaultIntepreter, so every
        /// later caller gets the same instance with the same keyword list.
        /// </summary>
        public static IInterpreter GetDefaultInterpreter()
        {
            if (s_defaultIntepreter == null)
            {
                s_defaultIntepreter = new DefaultInterpreter();
            }
            return s_defaultIntepreter;
        }

        /// <summary>
        /// Uses the same lazy caching as the default getter. Building this interpreter also runs
        /// its field initializer, which calls GetDefaultInterpreter, so a first call here can
        /// create both cached instances.
        /// </summary>
        public static IInterpreter GetXTabResultInterpreter()
        {
            if (s_xTabResultInterperter == null)
            {
                s_xTabResultInterperter = new XTabResultInterpreter();
            }
            return s_xTabResultInterperter;
        }

        /// <summary>
        /// Both caches are static and start null. The getters above fill them, and nothing in this
        /// class resets them.
        /// </summary>
        private static IInterpreter s_defaultIntepreter = null;
        private static IInterpreter s_xTabResultInterperter = null;
        public KeywordsInterpreterFactory()
        {
        }

        /// <summary>
        /// Produces the value that KeywordActivationLink passes to its Blowfish engine as the key.
        /// A fixed text and the given EncryptionKey are handed to a Blowfish CryptographyEngine's
        /// Encrypt, and its result is returned unchanged.
        /// </summary>
        public static string GetSecretKeyForActivationLink(string EncryptionKey)
        {
            VelreNix.Cryptography.CryptographyEngine crytoEngine = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.BlowFish);
            string secretKey = "<activation-link-secret>";
            return crytoEngine.Encrypt(secretKey, EncryptionKey);
        }

        /// <summary>
        /// The constructor fills KeywordsList. It runs once per cached instance, because
        /// GetDefaultInterpreter keeps the object it creates. The URL and version keywords are
        /// added first, then the user, group, company and right keywords, then the survey, clock
        /// and task keywords.
        /// </summary>
        private class DefaultInterpreter : InterpreterBase
        {
            public DefaultInterpreter()
            {
                KeywordsList.Add(new KeywordSyvonixVistaUrl());

                KeywordsList.Add(new KeywordApplicationVersion());

                KeywordsList.Add(new KeywordUserId());
                KeywordsList.Add(new KeywordUser());
                KeywordsList.Add(new KeywordEmail());
                KeywordsList.Add(new KeywordLogin());
                KeywordsList.Add(new KeywordUserLastConnection());
                KeywordsList.Add(new KeywordActivationLink());

                KeywordsList.Add(new KeywordGroupId());
                KeywordsList.Add(new KeywordGroup());

                KeywordsList.Add(new KeywordCompanyId());
                KeywordsList.Add(new KeywordCompany());

                KeywordsList.Add(new KeywordCompanyId());
                KeywordsList.Add(new KeywordCompany());

                KeywordsList.Add(new KeywordRightId());
                KeywordsList.Add(new KeywordRight());

                KeywordsList.Add(new KeywordSurveyId());
                KeywordsList.Add(new KeywordSurvey());
                KeywordsList.Add(new KeywordSurveyDescription());

                KeywordsList.Add(new KeywordDate());
                KeywordsList.Add(new KeywordHour());

                KeywordsList.Add(new KeywordTaskId());
                KeywordsList.Add(new KeywordTaskName());
                KeywordsList.Add(new KeywordTaskStartAt());
                KeywordsList.Add(new KeywordTaskFinishAt());
                KeywordsList.Add(new KeywordTaskDuration());
            }
        }

        #region " Default keywords "

        /// <summary>
        /// Yields the user's Id as text, so an Id of 42 gives "42". Either of the two registered
        /// tokens maps to that same value.
        /// </summary>
        private class KeywordUserId : KeywordBase
        {
            public KeywordUserId()
            {
                Keywords.Add("??UserId??");
                Keywords.Add("??UtilisateurId??");
            }

            /// <summary>
            /// The context must implement ISyvonixVistaContext or this cast throws
            /// InvalidCastException; the same holds for every default keyword that casts. With no
            /// user, the user keywords yield empty text rather than failing.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.User.Id.ToString();
            }
        }

        private class KeywordUser : KeywordBase
        {
            public KeywordUser()
            {
                Keywords.Add("??User??");
                Keywords.Add("??Utilisateur??");
            }

            /// <summary>
            /// Unlike the other user keywords, a missing user is not reported as empty text. It is
            /// fetched from AppContext and written back into the context, so any keyword read
            /// afterwards against the same context object sees that user.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    MyVistaContext.User = AppContext.GetUser();
                }
                return MyVistaContext.User.Name;
            }
        }


        /// <summary>
        /// The survey keywords depend on Survey rather than User. With no survey set they yield
        /// empty text; otherwise they yield the survey's Id, Name or Description as stored.
        /// </summary>
        private class KeywordSurveyId : KeywordBase
        {
            public KeywordSurveyId()
            {
                Keywords.Add("??SurveyId??");
                Keywords.Add("??EtudeId??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Survey == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.Survey.Id.ToString();
            }
        }

        private class KeywordSurvey : KeywordBase
        {
            public KeywordSurvey()
            {
                Keywords.Add("??Survey??");
                Keywords.Add("??Etude??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Survey == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.Survey.Name;
            }
        }

        private class KeywordSurveyDescription : KeywordBase
        {
            public KeywordSurveyDescription()
            {
                Keywords.Add("??SurveyDescription??");
                Keywords.Add("??DescriptionEtude??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Survey == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.Survey.Description;
            }
        }


        private class KeywordDate : KeywordBase
        {
            public KeywordDate()
            {
                Keywords.Add("??Date??");
            }

            /// <summary>
            /// Takes the local clock at the moment of interpretation. In a .NET custom format the
            /// slash is replaced by the current culture's date separator, so dd/MM/yyyy may print
            /// with dots or dashes under some cultures.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                return DateTime.Now.ToString("dd/MM/yyyy");
            }
        }

        private class KeywordHour : KeywordBase
        {
            public KeywordHour()
            {
                Keywords.Add("??Hour??");
                Keywords.Add("??Heure??");
            }

            /// <summary>
            /// HH is the 24-hour clock, so five past two in the afternoon prints as 14:05. The
            /// colon follows the culture's time separator.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                return DateTime.Now.ToString("HH:mm");
            }
        }

        private class KeywordSyvonixVistaUrl : KeywordBase
        {
            public KeywordSyvonixVistaUrl()
            {
                Keywords.Add("??SyvonixVistaUrl??");
            }

            /// <summary>
            /// Reads the UrlSyvonixVistaConnection entry from the AppSettings instance each time
            /// the keyword is interpreted, rather than keeping a copy in the keyword.
            /// KeywordActivationLink builds its link on the same entry.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                AppSettings instance = AppSettings.GetInstance();
                return instance[AppSettings.eKey.UrlSyvonixVistaConnection];
            }
        }

        private class KeywordApplicationVersion : KeywordBase
        {
            public KeywordApplicationVersion()
            {
                Keywords.Add("??VersionId??");
            }

            /// <summary>
            /// Returns the VerApp setting exactly as AppSettings supplies it, with no formatting.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                AppSettings instance = AppSettings.GetInstance();
                return instance[AppSettings.eKey.VerApp];
            }
        }



        private class KeywordEmail : KeywordBase
        {
            public KeywordEmail()
            {
                Keywords.Add("??Email??");
            }

            /// <summary>
            /// Returns the stored Email of the user in the context, or empty text when there is no
            /// user.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.User.Email;
            }
        }

        private class KeywordLogin : KeywordBase
        {
            public KeywordLogin()
            {
                Keywords.Add("??Login??");
                Keywords.Add("??Pseudonyme??");
            }

            /// <summary>
            /// The two tokens resolve to the same value, the user's Login.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.User.Login;
            }
        }

        private class KeywordUserLastConnection : KeywordBase
        {
            public KeywordUserLastConnection()
            {
                Keywords.Add("??LastConnection??");
                Keywords.Add("??DerniereConnexion??");
            }

            /// <summary>
            /// Formats the user's last connection with seconds, in the same day-first layout as
            /// ??Date??.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                // DateOfLastConnexion holds an OLE Automation date: a double counting days, with
                // the fractional part as the time of day. FromOADate converts it, so a fraction of
                // .5 prints as 12:00:00 and .75 as 18:00:00.
                return DateTime.FromOADate(MyVistaContext.User.DateOfLastConnexion).ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        /// <summary>
        /// Builds a login link that carries the user id and the creation time in encrypted form.
        /// Because the time is part of the payload, each interpretation produces a different link
        /// for the same user.
        /// </summary>
        private class KeywordActivationLink : KeywordBase
        {
            public KeywordActivationLink()
            {
                Keywords.Add("??ActivationLink??");
                Keywords.Add("??LienDActivation??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                // The key is derived again on every call by the factory's static method, from the
                // fixed argument passed here.
                string secretKey = KeywordsInterpreterFactory.GetSecretKeyForActivationLink("<activation-link-encryption-key>");



                VelreNix.Cryptography.CryptographyEngine ce = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.BlowFish);


                // The payload is the user id and the current local time as an OLE Automation
                // double, joined by a semicolon. Cultures that use a comma as decimal separator
                // would print the fraction with a comma; Replace turns it into a dot, so user 42
                // always yields the shape 42;<days>.<fraction>.
                string encryptedCode = MyVistaContext.User.Id + ";" + DateTime.Now.ToOADate().ToString().Replace(",", ".");

                // The payload and the derived key are passed to a fresh Blowfish engine. The
                // result is then URL-encoded so that any characters reserved in URLs survive
                // inside a query-string value.
                string encryptCode = ce.Encrypt(encryptedCode, secretKey);
                encryptCode = System.Web.HttpUtility.UrlEncode(encryptCode);

                AppSettings instance = AppSettings.GetInstance();
                // The link is the configured connection URL with the encoded cipher text appended
                // as the FTL query parameter.
                return instance[AppSettings.eKey.UrlSyvonixVistaConnection] + "?FTL=" + encryptCode;
            }
        }

        private class KeywordGroupId : KeywordBase
        {
            public KeywordGroupId()
            {
                Keywords.Add("??GroupId??");
                Keywords.Add("??GroupeId??");
            }

            /// <summary>
            /// Yields the user's GroupId as text, or empty text without a user.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.User.GroupId.ToString();
            }
        }

        private class KeywordGroup : KeywordBase
        {
            public KeywordGroup()
            {
                Keywords.Add("??Group??");
                Keywords.Add("??Groupe??");
            }

            /// <summary>
            /// Constructs a new Group from the user's GroupId on each interpretation and returns
            /// its Name.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                LorreLio.Group MyGroup = new LorreLio.Group(MyVistaContext.User.GroupId);
                return MyGroup.Name;
            }
        }

        private class KeywordCompanyId : KeywordBase
        {
            public KeywordCompanyId()
            {
                Keywords.Add("??CompanyId??");
                Keywords.Add("??SocieteId??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.User.CompanyId.ToString();
            }
        }

        private class KeywordCompany : KeywordBase
        {
            public KeywordCompany()
            {
                Keywords.Add("??Company??");
                Keywords.Add("??Societe??");
            }

            /// <summary>
            /// Constructs a new Company from the user's CompanyId on each interpretation and
            /// returns its Name.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                LorreLio.Company MyCompany = new LorreLio.Company(MyVistaContext.User.CompanyId);
                return MyCompany.Name;
            }
        }

        private class KeywordRight : KeywordBase
        {
            public KeywordRight()
            {
                Keywords.Add("??Right??");
                Keywords.Add("??Autorisation??");
            }

            /// <summary>
            /// Constructs a Right from the user's RightId and returns its Name. The variable
            /// MyCompany holds that Right.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                LorreLio.Right MyCompany = new LorreLio.Right(MyVistaContext.User.RightId);
                return MyCompany.Name;
            }
        }

        private class KeywordRightId : KeywordBase
        {
            public KeywordRightId()
            {
                Keywords.Add("??RightId??");
                Keywords.Add("??AutorisationId??");
            }

            /// <summary>
            /// Yields the user's RightId as text, or empty text without a user.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.User == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.User.RightId.ToString();
            }
        }


        private class KeywordTaskId : KeywordBase
        {
            public KeywordTaskId()
            {
                Keywords.Add("??Task:Id??");
                Keywords.Add("??Tache:Id??");
            }

            /// <summary>
            /// The task keywords read Task from the context; when it is missing they yield empty
            /// text.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Task == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.Task.Id.ToString();
            }
        }

        private class KeywordTaskName : KeywordBase
        {
            public KeywordTaskName()
            {
                Keywords.Add("??Task:Name??");
                Keywords.Add("??Tache:Nom??");
            }

            /// <summary>
            /// Returns the task's Name via ToString, or empty text when the context has no task.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Task == null)
                {
                    return string.Empty;
                }
                return MyVistaContext.Task.Name.ToString();
            }
        }

        private class KeywordTaskStartAt : KeywordBase
        {
            public KeywordTaskStartAt()
            {
                Keywords.Add("??Task:Begin??");
                Keywords.Add("??Tache:Debut??");
            }

            /// <summary>
            /// The start time comes from the task's Report. A task without a report yields empty
            /// text rather than a default time.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Task == null)
                {
                    return string.Empty;
                }
                if (MyVistaContext.Task.Report == null)
                {
                    return string.Empty;
                }
                
                return MyVistaContext.Task.Report.StartedAt.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        private class KeywordTaskFinishAt : KeywordBase
        {
            public KeywordTaskFinishAt()
            {
                Keywords.Add("??Task:End??");
                Keywords.Add("??Tache:Fin??");
            }

            /// <summary>
            /// Uses the same guards as the start keyword and the same day-first format with
            /// seconds, applied to the report's FinishAt.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Task == null)
                {
                    return string.Empty;
                }
                if (MyVistaContext.Task.Report == null)
                {
                    return string.Empty;
                }

                return MyVistaContext.Task.Report.FinishAt.ToString("dd/MM/yyyy HH:mm:ss");
            }
        }

        private class KeywordTaskDuration : KeywordBase
        {
            public KeywordTaskDuration()
            {
                Keywords.Add("??Task:Time??");
                Keywords.Add("??Tache:Temps??");
            }

            /// <summary>
            /// Picks a unit from the report's Duration, which is treated as milliseconds. Values
            /// under 1000 stay in ms, values under 60000 become seconds, and larger ones become
            /// minutes. For example, 999 gives 999ms, 2500 gives 2.5s and 90000 gives 1.5min.
            /// ToString uses the current culture, so the decimal mark may be a comma.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                ISyvonixVistaContext MyVistaContext = (ISyvonixVistaContext)Context;
                if (MyVistaContext.Task == null)
                {
                    return string.Empty;
                }
                if (MyVistaContext.Task.Report == null)
                {
                    return string.Empty;
                }

                double duration = MyVistaContext.Task.Report.Duration;
                string unit = "ms";
                if (duration >= 1000)
                {
                    if (duration >= 60000)
                    {
                        duration = duration / 60000;
                        unit = "min";
                    }
                    else
                    {
                        duration = duration / 1000;
                        unit = "s";
                    }
                }

                return duration.ToString() + unit;
            }
        }

        #endregion

        #region " XTabResult Keywords "

        /// <summary>
        /// The context handed to this interpreter is cast to IXTabResultContext by its own keywords
        /// and to ISyvonixVistaContext by the default ones, so it must satisfy both casts for every
        /// keyword that gets evaluated.
        /// </summary>
        private class XTabResultInterpreter : InterpreterBase
        {
            /// <summary>
            /// The field initializer runs before the constructor body and shares the cached default
            /// interpreter, rather than building a second keyword list.
            /// </summary>
            private IInterpreter m_MyDefaultInterpreter = KeywordsInterpreterFactory.GetDefaultInterpreter();
            public XTabResultInterpreter()
            {
                KeywordsList.Add(new KeywordPage());
                KeywordsList.Add(new KeywordPages());
                KeywordsList.Add(new KeywordTitle());
                KeywordsList.Add(new KeywordQuestionInRow());
                KeywordsList.Add(new KeywordQuestionInColumn());
                KeywordsList.Add(new KeywordHeaderLeft());
                KeywordsList.Add(new KeywordHeaderCenter());
                KeywordsList.Add(new KeywordHeaderRight());
                KeywordsList.Add(new KeywordFooterLeft());
                KeywordsList.Add(new KeywordFooterCenter());
                KeywordsList.Add(new KeywordFooterRight());
            }

            /// <summary>
            /// Default keywords are replaced first. The context returned by the default
            /// interpreter, not the original one, is then handed to this interpreter's own
            /// keywords.
            /// </summary>
            public override IContext Interpret(IContext Context)
            {
                IContext MyNewContext = m_MyDefaultInterpreter.Interpret(Context);
                return base.Interpret(MyNewContext);
            }
        }

        #region " Default keywords "

        private class KeywordPage : KeywordBase
        {
            public KeywordPage()
            {
                Keywords.Add("??Page??");
            }

            /// <summary>
            /// Yields CurrentPage as text. Like every cross-tab keyword, it casts the context to
            /// IXTabResultContext with no null checks on the values it reads.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.CurrentPage.ToString();
            }
        }

        private class KeywordPages : KeywordBase
        {
            public KeywordPages()
            {
                Keywords.Add("??Pages??");
            }

            /// <summary>
            /// Yields the total page count as text; together with ??Page?? it can form text such as
            /// "2 / 5".
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.PagesCount.ToString();
            }
        }

        private class KeywordTitle : KeywordBase
        {
            public KeywordTitle()
            {
                Keywords.Add("??Title??");
            }

            /// <summary>
            /// Returns the context's Title string as is.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Title;
            }
        }

        private class KeywordQuestionInRow : KeywordBase
        {
            public KeywordQuestionInRow()
            {
                Keywords.Add("??R??");
            }

            /// <summary>
            /// ??R?? yields the caption of the question placed in rows; ??C?? below yields the
            /// caption of the question placed in columns.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.CaptionOfQuestion.Row;
            }
        }

        private class KeywordQuestionInColumn : KeywordBase
        {
            public KeywordQuestionInColumn()
            {
                Keywords.Add("??C??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.CaptionOfQuestion.Column;
            }
        }

        private class KeywordHeaderLeft : KeywordBase
        {
            public KeywordHeaderLeft()
            {
                Keywords.Add("??HL??");
            }

            /// <summary>
            /// Headers holds both bands of text. Its Headers part supplies the left, centre and
            /// right header strings, and its Footers part, used by the three footer keywords below,
            /// supplies the footer strings.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Headers.Headers.Left;
            }
        }

        private class KeywordHeaderCenter : KeywordBase
        {
            public KeywordHeaderCenter()
            {
                Keywords.Add("??HC??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Headers.Headers.Center;
            }
        }

        private class KeywordHeaderRight : KeywordBase
        {
            public KeywordHeaderRight()
            {
                Keywords.Add("??HR??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Headers.Headers.Right;
            }
        }

        private class KeywordFooterLeft : KeywordBase
        {
            public KeywordFooterLeft()
            {
                Keywords.Add("??FL??");
            }

            /// <summary>
            /// Returns the left footer text; the centre and right footer keywords follow the same
            /// pattern.
            /// </summary>
            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Headers.Footers.Left;
            }
        }

        private class KeywordFooterCenter : KeywordBase
        {
            public KeywordFooterCenter()
            {
                Keywords.Add("??FC??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Headers.Footers.Center;
            }
        }

        private class KeywordFooterRight : KeywordBase
        {
            public KeywordFooterRight()
            {
                Keywords.Add("??FR??");
            }

            protected override string GetInterpretation(IContext Context)
            {
                IXTabResultContext MyXTabResultContext = (IXTabResultContext)Context;
                return MyXTabResultContext.Headers.Footers.Right;
            }
        }
        #endregion
        #endregion
    }
}
