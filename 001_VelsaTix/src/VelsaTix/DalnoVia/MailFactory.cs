#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using MelveZo;
using TelvoVik;
using EvroZo;
using VelsaTix.MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.LorreLio;

#endregion

namespace VelsaTix.DalnoVia
{
    /// <summary>
    /// Static entry points that hand out mail senders, templates, template collections and the
    /// shared pool; the concrete classes are private, so callers only ever see the interfaces.
    /// </summary>
    public sealed class MailFactory
    {
        #region Id

        // this instance must be the template uses to send the connection details to user
        public const int ConnectionMailtemplateId = 1;

        #endregion

        #region MailPool

        /// <summary>
        /// Created on the first GetMailPool call and returned on every later call, so all callers
        /// queue into the same pool.
        /// </summary>
        private static IMailPool _mailPool;

        /// <summary>
        /// Queues user and template pairs with Add, and sends them when Start runs Execute; each
        /// item is removed from the pool once it has been handled.
        /// </summary>
        private class MailPool : IMailPool
        {
            #region ParameterObject

            /// <summary>
            /// One queued send: the id of the user to mail and the id of the template to use.
            /// </summary>
            private struct PoolItem
            {
                public int UserId;
                public int EmailId;
            }

            #endregion

            /// <summary>
            /// One sender is reused for every pass, so its SMTP client is built once and its
            /// LastException holds the latest failure.
            /// </summary>
            private readonly IMailSender _mailSender = new MailSender();
            /// <summary>
            /// Keyed by BuildKey, so the same user and template pair is queued at most once at a
            /// time.
            /// </summary>
            private readonly HashList _pool = new HashList();

            /// <summary>
            /// Guarded by _stateLock; Running means a pass is draining the pool, so a concurrent
            /// Execute returns instead of sending the same items again.
            /// </summary>
            private eState _state = eState.Stopped;
            private readonly object _stateLock = new object();

            enum eState
            {
                Stopped,
                Running
            }

            /// <summary>
            /// For example, user 12 and email 3 give "12-3"; the invariant culture keeps the digits
            /// independent of the thread culture.
            /// </summary>
            private string BuildKey(int userId, int emailId)
            {
                return userId.ToString(CultureInfo.InvariantCulture) + "-" +
                       emailId.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Sends every item of a snapshot of the pool, then marks the pool stopped and calls
            /// itself so that items added during the pass are sent in a further pass; the recursion
            /// ends when the pool is empty or another pass is running.
            /// </summary>
            private void Execute()
            {
                lock (_stateLock)
                {
                    // A caller arriving while a pass runs returns here and relies on the recursive
                    // call at the end of that pass to send its items.
                    if (_state == eState.Running)
                        return;
                    // This check also ends the recursion from the end of the method.
                    if (_pool.Count == 0)
                        return;

                    _state = eState.Running;
                }

                // The loop indexes the copy, so Add calls during the pass do not shift the
                // indexes; removals go to the live pool by key.
                HashList mailCopy = _pool.GetCopy();
                // Per-pass cache keyed by email id, so each template and its translations are
                // loaded from the database once per pass, however many users share it.
                Hashtable mailTemplates = new Hashtable();
                UserCollection users = new UserCollection();

                for (int i = 0, n = mailCopy.Count; i < n; i++)
                {
                    PoolItem item = (PoolItem) mailCopy[i];

                    object objUser = users.GetObjectById(item.UserId);
                    // A user id that cannot be found is dropped from the pool without sending.
                    if (objUser != null)
                    {
                        User user = (User) objUser;
                        if (!mailTemplates.ContainsKey(item.EmailId))
                            mailTemplates.Add(item.EmailId, GetMailTemplate(item.EmailId));

                        IMailTemplate template = (IMailTemplate) mailTemplates[item.EmailId];
                        if (template != null)
                        {
                            string msg;
                            string msgDetails;
                            LogEvent.eType type;

                            // Resolves the user's translation of the template and sends it; on
                            // false the sender's LastException describes the failure.
                            if (_mailSender.Send(template, user))
                            {
                                msg = "Email '" + template.Name + "'  successfully sent to " + user.Name;
                                msgDetails = msg + "{" + user.Email + "}";
                                type = LogEvent.eType.Infos;
                            }
                            else
                            {
                                msg = "Cannot send the email '" + template.Name + "' to " + user.Name;
                                msgDetails = msg + "{" + user.Email + "}";

                                // Adds the sender's last error message on a second line of the
                                // logged details.
                                msgDetails += _mailSender.LastException != null
                                                  ? "\r\n" + _mailSender.LastException.Message
                                                  : "\r\nUnknown error";
                                type = LogEvent.eType.Warnings;
                            }
                            LogEvent.AddEvent(LogEvent.eLogFileType.Emailing, type, msg, msgDetails,
                                              "DalnoVia.MailFactory.MailPool.Execute()");

                            // Removed whether the send succeeded or not, so a failed mail is
                            // logged as a warning and is not retried.
                            _pool.Remove(mailCopy.GetKey(i));
                        }
                    }
                    else
                        _pool.Remove(mailCopy.GetKey(i));
                }

                // Reset before the recursive call, or that call would stop at the Running check
                // and skip items added during this pass.
                lock (_stateLock)
                    _state = eState.Stopped;

                // Sends whatever was queued during this pass; returns at once when the pool is
                // empty.
                Execute();
            }

            /// <summary>
            /// A pair already queued is ignored; nothing is sent until Start is called.
            /// </summary>
            public void Add(int userId, int emailId)
            {
                string key = BuildKey(userId, emailId);
                if (!_pool.ContainsKey(key))
                    _pool.Add(key,
                              new PoolItem {UserId = userId, EmailId = emailId});
            }

            /// <summary>
            /// Each string goes through Converter.ToInt, and every user gets the same email id.
            /// </summary>
            public void Add(string[] userIds, int emailId)
            {
                foreach (string userId in userIds)
                    Add(Converter.ToInt(userId), emailId);
            }

            /// <summary>
            /// Runs the passes on the calling thread and returns only when the pool is empty or a
            /// pass is already running elsewhere.
            /// </summary>
            public void Start()
            {
                try
                {
                    Execute();
                }
                catch
                {
                    // A pass that throws must not leave the pool marked as running, or no later
                    // Start would send again.
                    lock (_stateLock)
                        _state = eState.Stopped;
                    // Rethrows with the original stack trace after the state has been reset.
                    throw;
                }
            }
        }

        #endregion

        #region GetMail..

        /// <summary>
        /// Each call gives a new sender with its own SMTP client and its own LastException.
        /// </summary>
        public static IMailSender GetMailSender()
        {
            return new MailSender();
        }

        public static IMailTemplate GetMailTemplate()
        {
            return new MailTemplate();
        }

        /// <summary>
        /// Loads the template row with this id and then its translations.
        /// </summary>
        public static IMailTemplate GetMailTemplate(int id)
        {
            return new MailTemplate(id);
        }

        /// <summary>
        /// The collection reads every non-deleted template when it is constructed.
        /// </summary>
        public static IMailTemplateCollection GetMailTemplateCollection()
        {
            return new MailTemplateCollection();
        }

        #endregion

        #region GetMailPool

        public static IMailPool GetMailPool()
        {
            return _mailPool ?? (_mailPool = new MailPool());
        }

        #endregion

        #region MailTemplateCollection

        private sealed class MailTemplateCollection : BasicListBase<IMailTemplate>, IMailTemplateCollection
        {
            #region Constructors

            /// <summary>
            /// Builds one MailTemplate for each AV_Emails row with isDeleted=0; each template runs
            /// its own translation query while this reader is still open.
            /// </summary>
            public MailTemplateCollection()
            {
                Query qry = QueryFactory.GetQuery();
                IDataReader rdr = qry.GetReader("SELECT * FROM AV_Emails WHERE isDeleted=0");
                DataTable schema = qry.GetSchemaTable("AV_Emails");
                while (rdr.Read())
                    Add(new MailTemplate(new DbObjectComposite("AV_Emails", "EmailId", "Name", schema, rdr)));
                rdr.Close();
            }

            #endregion
        }

        #endregion

        #region MailSender

        /// <summary>
        /// Every overload funnels into Send(MailMessage): a user becomes a context, the context
        /// selects a translation, the translation becomes a MailMessage, and the message goes to
        /// SMTP.
        /// </summary>
        private class MailSender : IMailSender
        {
            #region Variable declarations

            private readonly AppSettings _mMySettings = AppSettings.GetInstance();
            /// <summary>
            /// Built by InitSmtp on the first send and reused by later sends from this sender.
            /// </summary>
            private SmtpClient _mMySmtp;

            #endregion

            /// <summary>
            /// Failures are reported through the return value and LastException rather than as an
            /// exception.
            /// </summary>
            public bool Send(MailMessage mailMessage)
            {
                InitSmtp();

                try
                {
                    _mMySmtp.Send(mailMessage);
                }
                catch (Exception exc)
                {
                    LastException = exc;
                    return false;
                }
                return true;
            }

            public bool Send(IMailTemplate template, ISyvonixVistaContext context)
            {
                return Send(template, context, null);
            }

            /// <summary>
            /// Picks the translation for the user's LanguageId, then the one for 2057, then the
            /// first one. For example, a user with language 1036 and a template holding 2057 and
            /// 1031 gets 2057; a template holding only 1031 gives 1031. Any bcCs addresses are
            /// added as blind copies.
            /// </summary>
            public bool Send(IMailTemplate template, ISyvonixVistaContext context, MailAddressCollection bcCs)
            {
                if (context.User == null)
                {
                    LastException = new Exception("No user found into the context");
                    return false;
                }

                IMailTemplateTranslation mailTranslation =
                    template.Translations.GetFromUniqueIdentifier(context.User.LanguageId.ToString(
                        CultureInfo.InvariantCulture));

                if (mailTranslation == null)
                {
                    mailTranslation = template.Translations.GetFromUniqueIdentifier(2057.ToString(CultureInfo.InvariantCulture));
                    if (mailTranslation == null && template.Translations.Count > 0)
                        mailTranslation = template.Translations[0];
                }

                if (mailTranslation == null)
                {
                    LastException = new Exception("Cannot found a translations of email template");
                    return false;
                }

                MailMessage mailMessage = mailTranslation.ToMailMessage(context);
                // ToMailMessage returns null when it fails; its own exception is passed on when
                // there is one, otherwise a generic one is set.
                if (mailMessage == null)
                {
                    if (mailTranslation.LastException != null)
                    {
                        LastException = mailTranslation.LastException;
                        return false;
                    }
                    LastException = new Exception("Cannot transform the template to a MailMessage");
                    return false;
                }

                // A null collection adds no blind copies.
                if (bcCs != null)
                    foreach (MailAddress address in bcCs)
                        mailMessage.Bcc.Add(address);

                return Send(mailMessage);
            }

            /// <summary>
            /// Keeps sending after failures, but stops after five failures only while no send has
            /// succeeded. For example, if the first five users fail, it returns false at the fifth;
            /// if the first user succeeds, every later failure is tolerated and the result is true.
            /// An empty collection returns false.
            /// </summary>
            public bool Send(IMailTemplate template, UserCollection users)
            {
                bool nothingSent = true;

                int errorCount = 0;
                for (int i = 0; i < users.Count; i++)
                {
                    if (Send(template, users[i]))
                        nothingSent = false;
                    else
                        errorCount++;
                    // After any success nothingSent stays false, so this check can no longer stop
                    // the loop.
                    if (errorCount >= 5)
                        if (nothingSent)
                        {
                            LastException = new Exception("The max number of errors during the email sending was reached!");
                            return false;
                        }
                }

                return !nothingSent;
            }

            public bool Send(IMailTemplate template, User myUser)
            {
                // Wraps the user in a fresh context, because the translation and the keyword
                // interpreter read the user from the context.
                ISyvonixVistaContext context = new SyvonixVistaContext();
                context.User = myUser;

                return Send(template, context);
            }

            /// <summary>
            /// Not cleared on success, so it can still hold an error from an earlier call.
            /// </summary>
            public Exception LastException { get; private set; }


            /// <summary>
            /// Reads the server, port, SSL flag and credentials once; settings changed later have
            /// no effect on a client that already exists.
            /// </summary>
            private void InitSmtp()
            {
                if (_mMySmtp != null)
                    return;
                string server = _mMySettings[AppSettings.eKey.SmtpServer];
                int port = Converter.ToInt(_mMySettings[AppSettings.eKey.SmtpPort]);

                _mMySmtp = new SmtpClient(server, port);

                string login = _mMySettings[AppSettings.eKey.SmtpLogin];
                string password = _mMySettings[AppSettings.eKey.SmtpPassword];

                _mMySmtp.EnableSsl = Converter.ToBoolean(_mMySettings[AppSettings.eKey.SmtpEnableSsl]);

                // Credentials are set when either value is non-empty; when both are empty the
                // client keeps its default credentials.
                if ((login != string.Empty) ||
                    (password != string.Empty))
                    _mMySmtp.Credentials = new System.Net.NetworkCredential(login, password);
            }
        }

        #endregion

        #region MailTemplate

        /// <summary>
        /// A row of AV_Emails together with its translations from AV_EmailContent; every
        /// constructor calls Init before InitTranslations because the translation query filters on
        /// Id.
        /// </summary>
        private class MailTemplate : DbObjectBase, IMailTemplate
        {
            #region Propriétés : Description, Translations

            public string Description
            {
                get { return MyDbObject["Description"].ValueAsString; }
                set { MyDbObject["Description"].Value = value; }
            }

            public IMailTemplateTranslationCollection Translations { get; set; }

            #endregion

            #region Méthodes : MailTemplate, CanDelete(), InitTranslations(), Save()

            public MailTemplate()
            {
                Translations = new MailTemplateTranslationCollection();
                Init("AV_Emails", "EmailId", "Name");
                InitTranslations();
            }

            public MailTemplate(int id)
            {
                Translations = new MailTemplateTranslationCollection();
                Init("AV_Emails", "EmailId", "Name", id);
                InitTranslations();
            }

            public MailTemplate(DbObjectComposite dbObject)
            {
                Translations = new MailTemplateTranslationCollection();
                Init(dbObject);
                InitTranslations();
            }

            /// <summary>
            /// Deletion of the connection-details template is refused with an exception in
            /// MyLastException; all other checks are left to the base class.
            /// </summary>
            protected override bool CanDelete()
            {
                if (Id == ConnectionMailtemplateId)
                {
                    MyLastException = new Exception("Cannot remove the email to send the connection details");
                    return false;
                }

                return base.CanDelete();
            }

            /// <summary>
            /// Clears the collection and reloads every AV_EmailContent row for this Id, one
            /// translation per row.
            /// </summary>
            private void InitTranslations()
            {
                Translations.Clear();

                Query qry = QueryFactory.GetQuery();
                DataTable schema = qry.GetSchemaTable("AV_EmailContent");
                string sql = "SELECT * FROM AV_EmailContent WHERE EmailId=" + Id;
                IDataReader rdr = qry.GetReader(sql);
                while (rdr.Read())
                    Translations.Add(new MailTemplateTranslation(schema, rdr));

                rdr.Close();
            }

            /// <summary>
            /// Saves the template row first so that Id is set, then replaces each translation with
            /// a delete followed by an insert on EmailId and LanguageId, all in one transaction.
            /// </summary>
            public override bool Save()
            {
                if (!base.Save())
                    return false;

                // Mise a jour des traductions
                IEnumerator<IMailTemplateTranslation> mailTranslationEnum = Translations.GetEnumerator();
                QueryTransaction qt = new QueryTransaction();
                while (mailTranslationEnum.MoveNext())
                {
                    // Gives translations added to a new template the Id that base.Save has just
                    // set.
                    mailTranslationEnum.Current.MailTemplateId = Id;
                    qt.Add(string.Format("Delete From AV_EmailContent WHERE EmailId={0} AND LanguageId={1}",
                                         mailTranslationEnum.Current.MailTemplateId,
                                         mailTranslationEnum.Current.LanguageId));
                    qt.Add(Query.GetInsertQuery("AV_EmailContent",
                                                ((MailTemplateTranslation) mailTranslationEnum.Current).GetFields()));
                }

                Query q = QueryFactory.GetQuery();
                // On failure the query's exception is copied to MyLastException and Save returns
                // false, after the template row itself has already been saved.
                if (!q.Execute(qt))
                {
                    MyLastException = q.LastException;
                    return false;
                }

                return true;
            }

            #endregion
        }

        #endregion

        #region MailTemplateTranslationCollection

        /// <summary>
        /// Translations are found by UniqueIdentifier, which is the LanguageId as a string.
        /// </summary>
        private class MailTemplateTranslationCollection :
            ExtendedListBase<IMailTemplateTranslation, IMailTemplateTranslationCollection>,
            IMailTemplateTranslationCollection
        {
            #region Méthodes : GetOrCreateTranslation()

            /// <summary>
            /// For example, if 1036 is absent, a new translation with LanguageId 1036 is added and
            /// then looked up again, so the caller gets the object that the collection holds.
            /// </summary>
            public IMailTemplateTranslation GetOrCreateTranslation(int languageId)
            {
                IMailTemplateTranslation translation =
                    GetFromUniqueIdentifier(languageId.ToString(CultureInfo.InvariantCulture));
                if (translation != null)
                    return translation;

                translation = new MailTemplateTranslation {LanguageId = languageId};
                Add(translation);
                return GetFromUniqueIdentifier(languageId.ToString(CultureInfo.InvariantCulture));
            }

            #endregion
        }

        #endregion

        #region MailTemplateTranslation

        private class MailTemplateTranslation : IMailTemplateTranslation
        {
            #region Variable declarations

            private readonly IDbFieldCollection _mMyFields;

            #endregion

            #region Constructors

            /// <summary>
            /// Builds an empty field set from the AV_EmailContent schema for a translation that has
            /// no row yet.
            /// </summary>
            public MailTemplateTranslation()
            {
                Query qry = QueryFactory.GetQuery();
                DataTable schema = qry.GetSchemaTable("AV_EmailContent");
                _mMyFields = DbObjectFactory.GetDbFieldCollection(schema);
            }

            /// <summary>
            /// Fields take their values from the reader's current row, so the caller must have
            /// advanced the reader first.
            /// </summary>
            public MailTemplateTranslation(DataTable schema, IDataReader record)
            {
                _mMyFields = DbObjectFactory.GetDbFieldCollection(schema,
                                                                  record);
            }

            #endregion

            /// <summary>
            /// Save passes these fields to Query.GetInsertQuery to build the insert.
            /// </summary>
            public IDbFieldCollection GetFields()
            {
                return _mMyFields;
            }

            #region Propriétés : MailTemplateId, LanguageId, Subject, Body, Priority

            public int MailTemplateId
            {
                get { return _mMyFields["EmailId"].ValueAsInt; }
                set { _mMyFields["EmailId"].Value = value; }
            }

            public int LanguageId
            {
                get { return _mMyFields["LanguageId"].ValueAsInt; }
                set { _mMyFields["LanguageId"].Value = value; }
            }

            public string Subject
            {
                get { return _mMyFields["Subject"].ValueAsString; }
                set { _mMyFields["Subject"].Value = value; }
            }

            public string Body
            {
                get { return _mMyFields["Body"].ValueAsString; }
                set { _mMyFields["Body"].Value = value; }
            }

            public int Priority
            {
                get { return _mMyFields["Priority"].ValueAsInt; }
                set { _mMyFields["Priority"].Value = value; }
            }

            public bool IsHtml
            {
                get { return _mMyFields["isHtml"].ValueAsBool; }
                set { _mMyFields["isHtml"].Value = value; }
            }

            public bool IsReadReceipt
            {
                get { return _mMyFields["isReadReceipt"].ValueAsBool; }
                set { _mMyFields["isReadReceipt"].Value = value; }
            }

            public string Attachments
            {
                get { return _mMyFields["Attachments"].ValueAsString; }
                set { _mMyFields["Attachments"].Value = value; }
            }

            #endregion

            #region Méthodes : ToMailMessage(), CleanBody()

            /// <summary>
            /// Runs the subject and the cleaned body through the keyword interpreter with the
            /// context as input, sets sender fields from settings, addresses the mail to the
            /// context user and attaches the listed files.
            /// </summary>
            public MailMessage ToMailMessage(ISyvonixVistaContext context)
            {
                if (context.User == null)
                {
                    LastException = new Exception("Cannot transform the object to a mail message because the user cannot be found in the context");
                    return null;
                }

                // Both subject and body are encoded as ISO-8859-1.
                MailMessage mailMessage = new MailMessage
                                              {
                                                  SubjectEncoding = System.Text.Encoding.GetEncoding("iso-8859-1"),
                                                  BodyEncoding = System.Text.Encoding.GetEncoding("iso-8859-1")
                                              };

                // Resolve the keywords in the subject of the email
                IInterpreter interpreter = KeywordsInterpreterFactory.GetDefaultInterpreter();
                // This overwrites context.Input, and after the body step it holds the body rather
                // than the caller's input.
                context.Input = Subject;
                IContext ctx = interpreter.Interpret(context);
                mailMessage.Subject = ctx.Output.ToString();

                // Resolve the keywords in the body of the email
                context.Input = CleanBody(Body);
                ctx = interpreter.Interpret(context);
                mailMessage.Body = ctx.Output.ToString();

                // sets the other params
                mailMessage.IsBodyHtml = IsHtml;
                // The stored number is cast directly to MailPriority, whose values are 0 Normal, 1
                // Low and 2 High.
                mailMessage.Priority = (MailPriority) Priority;

                // Sets the from, sender and replytoEmail
                AppSettings settings = AppSettings.GetInstance();
                MailAddress from = new MailAddress(settings[AppSettings.eKey.EmlSenderAddress],
                                                   settings[AppSettings.eKey.EmlSenderName]);
                mailMessage.From = from;
                mailMessage.Sender = from;
                // Clearing first leaves exactly one reply-to address, the configured sender.
                mailMessage.ReplyToList.Clear();
                mailMessage.ReplyToList.Add(from);

                // Add the recipients
                MailAddress address = new MailAddress(context.User.Email, context.User.Name);
                mailMessage.To.Add(address);

                // Add the attachments
                string[] attachments = Attachments.Split(new[] {';'});
                foreach (string attachment in attachments)
                    if (attachment != string.Empty)
                        if (File.Exists(attachment))
                            mailMessage.Attachments.Add(new Attachment(attachment));

                return mailMessage;
            }

            /// <summary>
            /// Removes each listed literal everywhere in the body, one after another; the matching
            /// is case-sensitive.
            /// </summary>
            private string CleanBody(string body)
            {
                string res = body.Replace("httpdummy:///", string.Empty);
                res = res.Replace("httDummy:///", string.Empty);
                res = res.Replace("richedit.aspx", string.Empty);
                res = res.Replace("%22", string.Empty);

                return res;
            }

            #endregion

            /// <summary>
            /// The collection's key, so each LanguageId should appear only once per template.
            /// </summary>
            public string UniqueIdentifier
            {
                get { return _mMyFields["LanguageId"].ValueAsString; }
            }


            /// <summary>
            /// Set only by ToMailMessage, when the context has no user.
            /// </summary>
            public Exception LastException { get; private set; }
        }
        #endregion
    }
}
