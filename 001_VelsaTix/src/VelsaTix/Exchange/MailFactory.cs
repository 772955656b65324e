/*
 * Builds and sends templated emails, and queues mails for background sending. MailFactory hands
 * out template, collection, sender and pool objects. A template loads its per-language
 * translations from the database, and saving it rewrites those rows. A sender picks the
 * translation matching the recipient's language and expands its keywords into a MailMessage, which
 * it sends over SMTP. The pool collects (user, template) pairs and works through them one pass at
 * a time, logging each outcome and draining entries added while a pass was running.
 */
namespace VelsaTix.Exchange {

	#region Using directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Data;
	using System.Net.Mail;
    using System.Net;
    using System.Diagnostics;
    using System.IO;

    using DataAccessLayer;
	using Core;
	using HashList = global::MelveZo.HashList;
	using User;
	using Survey.Scripting;
	using Exceptions;
    using Schemas = DataAccessLayer.Schemas;

    #endregion Using directives

    public sealed class MailFactory {
        public static IMailSender GetMailSender() {
            return new MailSender();
        }

        public static IMailTemplate GetMailTemplate(IContext context) {
            return new MailTemplate(context);
        }

        public static IMailTemplate GetMailTemplate(IContext context, Int32 id) {
            return new MailTemplate(context, id);
        }

        public static IMailTemplateCollection GetMailTemplateCollection(IContext context) {
            return new MailTemplateCollection(context);
        }

        /// <summary>
        /// Creates the pool on the first call and stores it in a static field. Every later call
        /// returns that same instance, so the context passed on later calls is ignored.
        /// </summary>
        public static IMailPool GetMailPool(IContext context) {
            return _mailPool ?? (_mailPool = new MailPool(context));
        }

        /// <summary>
        /// Id of the template that CanDelete refuses to delete.
        /// </summary>
        public const Int32 ConnectionMailtemplateId = 1;
        private static IMailPool _mailPool;

        #region Nested type: MailTemplateCollection

        /// <summary>
        /// Loads every template row whose IsDeleted flag is 0 when constructed. Each row is wrapped
        /// in a MailTemplate built straight from the reader, so no extra query per template is
        /// needed.
        /// </summary>
        private sealed class MailTemplateCollection : BasicListBase<IMailTemplate>, IMailTemplateCollection {
            public MailTemplateCollection(IContext context) {
                Query query = QueryFactory.GetQuery();

                string strQuery = "SELECT * FROM " + Schemas.Table.MailTemplates.TableName + " WHERE " + Schemas.Table.MailTemplates.IsDeleted + "=0";
                IDataReader reader = query.GetReader(strQuery);

                while (reader.Read()) {
                    Add(new MailTemplate(context, new DbObjectComposite(context, Schemas.Table.MailTemplates, reader)));
                }

                // The reader is closed only after every row has been consumed, because each
                // MailTemplate is built from the current row.
                reader.Close();
            }
        }

        #endregion

        #region Nested type: MailSender

        /// <summary>
        /// Each instance lazily builds and keeps its own SmtpClient. Failures are reported through
        /// a false return plus LastException rather than by throwing.
        /// </summary>
        private class MailSender : IMailSender {
            /// <summary>
            /// Wraps the raw SMTP send: any exception is stored in LastException and turned into
            /// false, so callers must check the return value.
            /// </summary>
            public bool Send(MailMessage mailMessage) {
                InitSmtp();

                try {
                    _mMySmtp.Send(mailMessage);
                } catch (Exception ex) {
                    LastException = ex;
                    return false;
                }

                return true;
            }

            public bool Send(IMailTemplate template, IEvroZoContext evroZoContext) {
                return Send(template, evroZoContext, null);
            }
            /// <summary>
            /// Chooses the recipient's translation, renders it for the context's user, appends the
            /// optional BCC addresses and sends. Each failure path sets LastException and returns
            /// false.
            /// </summary>
            public bool Send(IMailTemplate template, IEvroZoContext evroZoContext, MailAddressCollection bcCs) {
                if (evroZoContext.User == null) {
                    LastException = new Exception("No user found into the context");
                    return false;
                }

                // Translations are keyed by their language id as an invariant string, so the
                // user's LanguageId is formatted the same way before the lookup.
                IMailTemplateTranslation templateTranslation = template.Translations.GetFromUniqueIdentifier(evroZoContext.User.LanguageId.ToString(CultureInfo.InvariantCulture));
                // Fallback order: the user's language, then the translation keyed 2057, then the
                // first translation in the list. A template with no translations ends in the error
                // below.
                if (templateTranslation == null) {
                    templateTranslation = template.Translations.GetFromUniqueIdentifier(2057.ToString(CultureInfo.InvariantCulture));
                    if (templateTranslation == null && template.Translations.Count > 0) {
                        templateTranslation = template.Translations[0];
                    }
                }

                if (templateTranslation == null) {
                    LastException = new Exception("Cannot found a translations of email template");
                    return false;
                }

                MailMessage mailMessage = templateTranslation.ToMailMessage(evroZoContext);
                if (mailMessage == null) {
                    // When rendering fails, the translation's own exception is passed on if it has
                    // one, since it explains the cause better than the generic message.
                    if (templateTranslation.LastException != null) {
                        LastException = templateTranslation.LastException;
                        return false;
                    }
                    LastException = new Exception("Cannot transform the template to a MailMessage");
                    return false;
                }

                // BCC addresses are added after rendering, because ToMailMessage only fills in the
                // sender and the single To address.
                if (bcCs != null) {
                    foreach (MailAddress mailAddress in bcCs) {
                        mailMessage.Bcc.Add(mailAddress);
                    }
                }

                return Send(mailMessage);
            }

            public bool Send(IMailTemplate template, IUserCollection users) {
                bool success = true;
                Int32 nbError = 0;

                foreach (IUser user in users) {
                    if (Send(template, user)) {
                        success = false;
                    } else {
                        nbError++;
                    }

                    if (nbError >= 5 && success) {
                        LastException = new Exception("The max number of errors during the email sending was reached!");
                        return false;
                    }
                }

                return !success;
            }

            /// <summary>
            /// Builds a fresh context for the given user, so keywords in the template are resolved
            /// against that user rather than the caller's context.
            /// </summary>
            public bool Send(IMailTemplate template, IUser myUser) {
                IContext syvonixVistaContext = ContextFactory.CreateNewContext(myUser, null);
                IEvroZoContext context = new EvroZoContext(syvonixVistaContext);

                return Send(template, context);
            }

            /// <summary>
            /// Runs at most once per sender, because the client is kept after the first call.
            /// Settings changed later are not picked up by an existing sender.
            /// </summary>
            private void InitSmtp() {
                if (_mMySmtp != null)
                    return;

                String smtpServeur = _mMySettings[AppSettings.eKey.SmtpServer];
                Int32 smtpPort = Converter.ToInt(_mMySettings[AppSettings.eKey.SmtpPort]);

                _mMySmtp = new SmtpClient(smtpServeur, smtpPort);
                String login = _mMySettings[AppSettings.eKey.SmtpLogin];
                String pwd = _mMySettings[AppSettings.eKey.SmtpPassword];
                _mMySmtp.EnableSsl = Converter.ToBoolean(_mMySettings[AppSettings.eKey.SmtpEnableSsl]);

                // Credentials are attached only when a login or a password is configured. If both
                // are empty, the client connects without authentication.
                if (login != String.Empty || pwd != String.Empty) {
                    _mMySmtp.Credentials = new NetworkCredential(login, pwd);
                }
            }

            public Exception LastException { get; private set; }

            private readonly AppSettings _mMySettings = AppSettings.GetInstance();
            private SmtpClient _mMySmtp;
        }

        #endregion

        #region Nested type: MailTemplate

        /// <summary>
        /// Database-backed template. Each constructor first initialises the base row (new, by id,
        /// or from a reader row) and then loads translations. That order matters because
        /// InitTranslations filters on Id.
        /// </summary>
        private class MailTemplate : DbObjectBase, IMailTemplate {
            public MailTemplate(IContext context)
                : base(context, Schemas.Table.MailTemplates) {
                Translations = new MailTemplateTranslationCollection(context);
                Init();
                InitTranslations();
            }

            public MailTemplate(IContext context, Int32 id)
                : base(context, Schemas.Table.MailTemplates) {
                Translations = new MailTemplateTranslationCollection(context);
                Init(id);
                InitTranslations();
            }

            public MailTemplate(IContext context, DbObjectComposite dbObject)
                : base(context, Schemas.Table.MailTemplates) {
                Translations = new MailTemplateTranslationCollection(context);
                Init(dbObject);
                InitTranslations();
            }

            /// <summary>
            /// Replaces the in-memory translations with the rows whose TemplateId equals this
            /// template's Id. The schema is read once and shared by every translation built in the
            /// loop.
            /// </summary>
            private void InitTranslations() {
                Translations.Clear();

                Query query = QueryFactory.GetQuery();

                Hashtable schema = query.GetSchemaTable(Schemas.Table.MailTemplateTranslations.TableName);

                string strQuery = "SELECT * FROM " + Schemas.Table.MailTemplateTranslations.TableName + " WHERE " + Schemas.Table.MailTemplateTranslations.TemplateId + "=" +
                                  Id;
                IDataReader reader = query.GetReader(strQuery);

                while (reader.Read()) {
                    Translations.Add(new MailTemplateTranslation(Context, schema, reader));
                }

                reader.Close();
            }

            public String Description {
                get { return MyDbObject[Schemas.Table.MailTemplates.Description].ValueAsString; }
                set { MyDbObject[Schemas.Table.MailTemplates.Description].Value = value; }
            }

            public IMailTemplateTranslationCollection Translations { get; set; }

            /// <summary>
            /// Blocks deletion of the template whose id is ConnectionMailtemplateId and records an
            /// exception. Every other template defers to the base rules.
            /// </summary>
            protected override bool CanDelete() {
                if (Id == ConnectionMailtemplateId) {
                    SetException(new CouldNotDeleteDefaultItemException(this), true);
                    return false;
                }

                return base.CanDelete();
            }

            /// <summary>
            /// Saves the template row first, and gives up if that fails. The translations are
            /// written only afterwards, in a single transaction, so they carry the template's Id.
            /// </summary>
            public override bool Save() {
                bool bSaved = base.Save();

                if (!bSaved)
                    return false;

                // Save the translations
                string str = "Delete From " + Schemas.Table.MailTemplateTranslations.TableName + " WHERE " + Schemas.Table.MailTemplateTranslations.TemplateId + "={0} AND " +
                             Schemas.Table.MailTemplateTranslations.LanguageId + "={1}";

                IEnumerator<IMailTemplateTranslation> enumer = Translations.GetEnumerator();
                QueryTransaction queryTransaction = new QueryTransaction();

                // For each translation, its TemplateId is set to this template's Id, then a delete
                // of any existing row for that template and language is queued before an insert of
                // the current fields. Re-saving therefore replaces rows instead of duplicating
                // them.
                while (enumer.MoveNext()) {
                    enumer.Current.MailTemplateId = Id;

                    queryTransaction.Add(String.Format(str, enumer.Current.MailTemplateId, enumer.Current.LanguageId));
                    queryTransaction.Add(Query.GetInsertQuery(Schemas.Table.MailTemplateTranslations.TableName, ((MailTemplateTranslation) enumer.Current).GetFields()));
                }

                Query query = QueryFactory.GetQuery();
                // If the transaction fails, the query's exception is stored and Save returns
                // false, even though the template row itself was already saved.
                bool success = query.Execute(queryTransaction);

                if (!success) {
                    SetException(query.LastException, false);
                    return false;
                }

                return true;
            }
        }

        #endregion

        #region Nested type: MailTemplateTranslationCollection

        /// <summary>
        /// Keeps the context so that translations created on demand can read the translation table
        /// schema.
        /// </summary>
        private class MailTemplateTranslationCollection : ExtendedListBase<IMailTemplateTranslation, IMailTemplateTranslationCollection>, IMailTemplateTranslationCollection {
            private readonly IContext _context;

            public MailTemplateTranslationCollection(IContext context) {
                _context = context;
            }

            /// <summary>
            /// Returns the translation for a language, creating and adding an empty one if none
            /// exists. For example, languageId 7 is looked up as "7", which matches
            /// UniqueIdentifier. The result is fetched again from the list after Add, so the caller
            /// gets the instance held by the collection.
            /// </summary>
            public IMailTemplateTranslation GetOrCreateTranslation(Int32 languageId) {
                IMailTemplateTranslation translation = GetFromUniqueIdentifier(languageId.ToString(CultureInfo.InvariantCulture));
                if (translation != null)
                    return translation;

                translation = new MailTemplateTranslation(_context) {LanguageId = languageId};

                Add(translation);
                return GetFromUniqueIdentifier(languageId.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion

        #region Nested type: MailTemplateTranslation

        /// <summary>
        /// Exposes one translation-table row as typed properties over a field collection. GetFields
        /// hands that collection to Save to build the insert statement.
        /// </summary>
        private class MailTemplateTranslation : IMailTemplateTranslation {
            private readonly IDbFieldCollection _mMyFields;
            private readonly IContext _context;

            /// <summary>
            /// Used for a new translation: reads the table schema itself and starts with an empty
            /// field collection.
            /// </summary>
            public MailTemplateTranslation(IContext context) {
                _context = context;
                Query query = QueryFactory.GetQuery();
                Hashtable schema = query.GetSchemaTable(Schemas.Table.MailTemplateTranslations.TableName);

                _mMyFields = DbObjectFactory.GetDbFieldCollection(schema);
            }

            /// <summary>
            /// Used when loading: fills the fields from the reader's current row, using a schema
            /// the caller has already read.
            /// </summary>
            public MailTemplateTranslation(IContext context, Hashtable schema, IDataReader record) {
                _context = context;
                _mMyFields = DbObjectFactory.GetDbFieldCollection(schema, record);
            }

            public IDbFieldCollection GetFields() {
                return _mMyFields;
            }

            public Int32 MailTemplateId {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.TemplateId].ValueAsInt; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.TemplateId].Value = value; }
            }

            public Int32 LanguageId {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.LanguageId].ValueAsInt; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.LanguageId].Value = value; }
            }

            public String Subject {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.Subject].ValueAsString; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.Subject].Value = value; }
            }

            public String Body {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.Body].ValueAsString; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.Body].Value = value; }
            }

            public Int32 Priority {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.Priority].ValueAsInt; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.Priority].Value = value; }
            }

            public Boolean IsHtml {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.IsHTML].ValueAsBool; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.IsHTML].Value = value; }
            }

            public Boolean IsReadReceipt {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.IsReadReceipt].ValueAsBool; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.IsReadReceipt].Value = value; }
            }

            public String Attachments {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.Attachments].ValueAsString; }
                set { _mMyFields[Schemas.Table.MailTemplateTranslations.Attachments].Value = value; }
            }

            /// <summary>
            /// Returns null with LastException set when the context has no user. Otherwise it
            /// renders the subject and then the cleaned body through the keyword interpreter. Both
            /// steps write into evroZoContext.Input, so the caller's context is left holding the
            /// body text.
            /// </summary>
            public MailMessage ToMailMessage(IEvroZoContext evroZoContext) {
                if (evroZoContext.User == null) {
                    LastException = new Exception("Cannot transform the object to a mail message because the user cannot be found in the context");
                    return null;
                }

                // Subject and body are encoded as ISO-8859-1.
                MailMessage mail = new MailMessage {SubjectEncoding = Encoding.GetEncoding("iso-8859-1"), BodyEncoding = Encoding.GetEncoding("iso-8859-1")};

                IInterpreter interpreter = KeywordsInterpreterFactory.GetDefaultInterpreter(_context);

                evroZoContext.Input = Subject;
                IEvroZoContextBase data = interpreter.Interpret(evroZoContext);
                mail.Subject = data.Output.ToString();
               
                evroZoContext.Input = CleanBody(Body);
                data = interpreter.Interpret(evroZoContext);
                mail.Body = data.Output.ToString();

                mail.IsBodyHtml = IsHtml;
                // The stored Priority integer is cast straight to MailPriority.
                mail.Priority = (MailPriority) Priority;

                AppSettings settings = AppSettings.GetInstance();
                // The configured sender address is used as From, Sender and the only Reply-To
                // address.
                MailAddress from = new MailAddress(settings[AppSettings.eKey.EmlSenderAddress], settings[AppSettings.eKey.EmlSenderName]);
                mail.From = from;
                mail.Sender = from;
                mail.ReplyToList.Clear();
                mail.ReplyToList.Add(from);

                MailAddress to = new MailAddress(evroZoContext.User.Email, evroZoContext.User.Name);
                mail.To.Add(to);

                // Attachments holds file paths separated by semicolons. With "a.pdf;;b.pdf", the
                // empty middle entry is skipped. A path that does not exist on disk is also
                // skipped silently rather than failing the message.
                string[] filesPath = Attachments.Split(';');
                foreach (string filePath in filesPath) {
                    if (filePath == String.Empty)
                        continue;
                    if(!File.Exists(filePath))
                        continue;
                    
                    mail.Attachments.Add(new Attachment(filePath));
                }

                return mail;
            }

            private string CleanBody(string body) {
                string ret;
                ret = body.Replace("httpdummy:///", String.Empty);
                ret = ret.Replace("httDummy:///", String.Empty);
                ret = ret.Replace("richedit.aspx", String.Empty);
                ret = ret.Replace("%22", String.Empty);

                return ret;
            }

            /// <summary>
            /// Returns the language id as a string, which is the key GetFromUniqueIdentifier
            /// matches against.
            /// </summary>
            public String UniqueIdentifier {
                get { return _mMyFields[Schemas.Table.MailTemplateTranslations.LanguageId].ValueAsString; }
            }

            public Exception LastException { get; private set; }
        }

        #endregion

        #region Nested type: MailPool

        /// <summary>
        /// Queue of pending (user, template) sends. It is shared through MailFactory's static
        /// instance, and every access to the queue and to the run state happens under a lock on
        /// _pool.
        /// </summary>
        private class MailPool : IMailPool {
            public MailPool(IContext context) {
                _context = context;
            }

            /// <summary>
            /// Entries are deduplicated by key, so adding the same user and template twice while
            /// they wait queues only one send.
            /// </summary>
            public void Add(Int32 userId, Int32 emailId) {
                string key = BuildKey(userId, emailId);

                lock (_pool) {
                    if (!_pool.ContainsKey(key)) {
                        _pool.Add(key, new PoolItem { UserId = userId, EmailId = emailId});
                    }
                }
            }

            /// <summary>
            /// Each string is converted with Converter.ToInt before being queued.
            /// </summary>
            public void Add(string[] userIds, Int32 emailId) {
                foreach (string userId in userIds) {
                    Add(Converter.ToInt(userId), emailId);
                }
            }

            public void Start() {
                Execute();
            }

            /// <summary>
            /// Example: user 12 and email 3 give the key "12-3".
            /// </summary>
            private string BuildKey(Int32 userId, Int32 emailId) {
                return userId.ToString(CultureInfo.InvariantCulture) + "-" + emailId.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Takes a snapshot of the queue under the lock, then processes it outside the lock so
            /// Add is not blocked while mails are sent. Each handled entry is removed by its key,
            /// whether the send succeeded, failed, or was skipped.
            /// </summary>
            private void Execute() {
                HashList pool;
                lock (_pool) {
                    // The Running state stops a second caller from processing the same entries at
                    // the same time. That caller simply returns and leaves the work to the active
                    // pass.
                    if (_state == eState.Running || _pool.Count == 0) {  // Already running or nothing to do
                        return;
                    }

                    _state = eState.Running;

                    pool = _pool.GetCopy();
                }
                try {
                    // Each template is loaded at most once per pass, keyed by EmailId, because
                    // many users usually share a template.
                    Hashtable templates = new Hashtable();
                    IUserCollection users = UserFactory.GetUserCollection(_context);

                    for (Int32 i = 0, l = pool.Count; i < l; ++i) {
                        PoolItem item = (PoolItem) pool[i];

                        IUser user = users.GetById(item.UserId);
                        // Entries whose user id is not in the user collection are dropped without
                        // sending or logging.
                        if (user == null) {
                            lock (_pool) {
                                _pool.Remove(pool.GetKey(i));
                            }
                            continue;
                        }

                        if (!templates.ContainsKey(item.EmailId)) {  // Put the template in cache if we didn't load it
                            templates.Add(item.EmailId, GetMailTemplate(_context, item.EmailId));
                        }

                        IMailTemplate template = (IMailTemplate) templates[item.EmailId];
                        if (template == null) {
                            lock (_pool) {
                                _pool.Remove(pool.GetKey(i));
                            }
                            continue;
                        }

                        // Both outcomes are logged. On failure, the sender's LastException is
                        // attached to the error log entry.
                        if (_mailSender.Send(template, user)) {
                            String logMessage = "Email '" + template.Name + "'  successfully sent to " + user.Name;
                            String logTechMessage = logMessage + "{" + user.Email + "}";
                            VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(_context, logMessage, logTechMessage, EventLogEntryType.Information));
                        } else {
                            String logMessage = "Cannot send the email '" + template.Name + "' to " + user.Name;
                            String logTechMessage = logMessage + "{" + user.Email + "}";
                            VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(_context, _mailSender.LastException, logMessage, logTechMessage, EventLogEntryType.Error));
                        }

                        lock (_pool) {
                            _pool.Remove(pool.GetKey(i));  // Remove the processed item
                        }
                    }
                } finally {
                    // State is reset in finally, so an exception during a pass does not leave the
                    // pool marked as running forever.
                    lock (_pool) {
                        _state = eState.Stopped;
                    }
                }

                // Starts another pass to handle entries added during this one. It returns
                // immediately once the queue is empty.
                Execute();  // Check if there are new pool items to handle meanwhile.
            }

            private struct PoolItem {
                public Int32 UserId;
                public Int32 EmailId;
            }

            private enum eState {
                Stopped = 0,
                Running = 1
            }

            private readonly IContext _context;
            private eState _state = eState.Stopped;
            private readonly IMailSender _mailSender = new MailSender();
            private readonly HashList _pool = new HashList();
        }

        #endregion
    }
}
