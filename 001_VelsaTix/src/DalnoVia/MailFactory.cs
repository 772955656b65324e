/*
 * Provides factory methods for the mailing pieces: email templates and their per-language
 * translations, loaded from AV_Emails and AV_EmailContent, an SMTP sender, and one shared send
 * queue. A template loads all its translation rows when constructed, and Save writes them back. To
 * send, MailSender picks one translation for the context user, and the translation builds a
 * MailMessage by passing its subject and body through the keyword interpreter. MailPool keeps
 * unique user/template pairs and, on Start, sends each pair through its own MailSender and logs
 * the result. The SMTP client is built from AppSettings on the first send and then reused by that
 * sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.IO;
using MelveZo;
using LorreLio;
using TelneNo;
using EvroZo;
using NetMail = System.Net.Mail;
using TelvoVik;

namespace DalnoVia
{
	public sealed class MailFactory
	{
		/// <summary>
		/// CanDelete refuses to delete the template with this id, so it cannot be removed through
		/// this code.
		/// </summary>
		public const int CONNECTION_MAILTEMPLATE_ID = 1;

		public static IMailSender GetMailSender()
		{
			return new MailSender();
		}

		public static IMailTemplate GetMailTemplate()
		{
			return new MailTemplate();
		}

		public static IMailTemplate GetMailTemplate(int Id)
		{
			return new MailTemplate(Id);
		}

		public static IMailTemplateCollection GetMailTemplateCollection()
		{
			return new MailTemplateCollection();
		}

		public static IMailPool GetMailPool()
		{
			// The queue is created on the first call and kept in a static field, so every later
			// caller shares the same queue.
			return _mailPool ?? (_mailPool = new MailPool());
		}

		private static IMailPool _mailPool;
		
		#region MailTemplateCollection

		private class MailTemplateCollection : BasicListBase<IMailTemplate>, IMailTemplateCollection
		{
			#region Constructor

			/// <summary>
			/// Loads every AV_Emails row with isDeleted=0 as a template. Each template's
			/// constructor runs its own query for its translations, so N rows mean N further
			/// queries.
			/// </summary>
			public MailTemplateCollection()
			{
				Query MyQuery = QueryFactory.GetQuery();

				string MyQueryString = "SELECT * FROM AV_Emails WHERE isDeleted=0";

				IDataReader MyReader = MyQuery.GetReader( MyQueryString );
				DataTable MySchema = MyQuery.GetSchemaTable( "AV_Emails" );

				while( MyReader.Read() )
				{
					Add(new MailTemplate(new DbObjectComposite( "AV_Emails", "EmailId", "Name", MySchema, MyReader )));
				}
				MyReader.Close();
			}
			#endregion

		}

		#endregion
		
		#region MailSender

		private class MailSender : IMailSender
		{
			#region Constructor

			private AppSettings m_MySettings = AppSettings.GetInstance();

			public MailSender()
			{
			}

			#endregion

			/// <summary>
			/// Any exception from the SMTP send is caught and kept in LastException, and false is
			/// returned. LastException is not reset after a successful send, so it always holds the
			/// last recorded failure.
			/// </summary>
			public bool Send(NetMail.MailMessage MailMessage)
			{
				InitSmtp();
				try
				{
					m_MySmtp.Send(MailMessage);
				}
				catch (Exception ex)
				{
					m_MyLastException = ex;
					return false;
				}
				return true;
			}

			public bool Send(IMailTemplate Template, ISyvonixVistaContext Context )
			{
				return Send(Template, Context, null);
			}

			public bool Send(IMailTemplate Template, ISyvonixVistaContext Context, NetMail.MailAddressCollection BCCs)
			{
				// A translation can only be chosen, and the recipient address set, from a user, so
				// a context without one fails at once.
				if (Context.User == null)
				{
					m_MyLastException = new Exception("No user found into the context");
					return false;
				}

				// Translations are keyed by LanguageId as a string: the user's language first.
				IMailTemplateTranslation MyTranslation = Template.Translations.GetFromUniqueIdentifier(Context.User.LanguageId.ToString());

				// Deuxieme chance, on se rabat sur la langue 2057
				if (MyTranslation == null)
				{
					MyTranslation = Template.Translations.GetFromUniqueIdentifier(2057.ToString());
				}
            
				// Derniere chance, on prend la premiere translations
				if (MyTranslation == null && Template.Translations.Count > 0)
				{
					MyTranslation = Template.Translations[0];
				}

				// This is reached only when the template has no translations at all.
				if (MyTranslation == null)
				{
					m_MyLastException = new Exception("Cannot found a translations of email template");
					return false;
				}

				// A null message may come with the translation's own exception. That exception is
				// passed on when present; otherwise a generic error is recorded.
				NetMail.MailMessage MyMailMessage = MyTranslation.ToMailMessage(Context);
				if (MyMailMessage == null)
				{
					if (MyTranslation.LastException != null)
					{
						m_MyLastException = MyTranslation.LastException;
						return false;
					}

					m_MyLastException = new Exception("Cannot transform the template to a MailMessage");
					return false;
				}

				// Blind copies are added after the message is built, so every BCC gets the same
				// rendered text as the context user.
				if (BCCs != null)
				{
					foreach (NetMail.MailAddress MyMailAddress in BCCs)
					{
						MyMailMessage.Bcc.Add(MyMailAddress);
					}
				}

				return Send(MyMailMessage);
			}

			/// <summary>
			/// Sends to each user in order through the single-user overload. MyNbErrors counts the
			/// failed sends and is checked against 5 after each user.
			/// </summary>
			public bool Send(IMailTemplate Template, UserCollection Users)
			{
				bool MyIsGlobalSuccessfull = true;
				int MyNbErrors = 0;

				for (int i = 0; i < Users.Count; i++)
				{
					if (Send(Template, Users[i]))
				{
						MyIsGlobalSuccessfull = false;
					}
					else
					{
						MyNbErrors++;
					}

					if (MyNbErrors >= 5)
					{
						if (MyIsGlobalSuccessfull)
						{
							m_MyLastException = new Exception("The max number of errors during the email sending was reached!");
							return false;
						}
					}
				}

				if (MyIsGlobalSuccessfull)
					return false;

				return true;
			}

			public bool Send(IMailTemplate Template, User MyUser)
			{
				// Wraps the bare user in a fresh context, because template rendering and recipient
				// selection read the user from a context.
				ISyvonixVistaContext MyDummyContext = new SyvonixVistaContext();
				MyDummyContext.User = MyUser;
				return Send(Template, MyDummyContext);
			}

			private void InitSmtp()
			{
				// The SMTP client is built once for each MailSender. Changes to the SMTP settings
				// after the first send do not reach an existing sender.
				if (m_MySmtp != null)
					return;

				string MySMTPServer = m_MySettings[AppSettings.eKey.SMTPServer];
				int MySMTPPort = Converter.ToInt(m_MySettings[AppSettings.eKey.SMTPPort]);

				m_MySmtp = new NetMail.SmtpClient(MySMTPServer, MySMTPPort);

				
				string MyLogin = m_MySettings[AppSettings.eKey.SMTPLogin];
				string MyPassword = m_MySettings[AppSettings.eKey.SMTPPassword];
				m_MySmtp.EnableSsl = Converter.ToBoolean(m_MySettings[AppSettings.eKey.SMTPEnableSSL]);

				// Credentials are attached only when a login or a password is configured.
				// Otherwise the client keeps its default credentials.
				if (MyLogin != string.Empty || MyPassword != string.Empty )
					m_MySmtp.Credentials = new System.Net.NetworkCredential(MyLogin, MyPassword);

			}

			private NetMail.SmtpClient m_MySmtp;

			public Exception LastException
			{
				get { return m_MyLastException; }
			}

			private Exception m_MyLastException;

		}

		#endregion
		
		#region MailTemplate

		private class MailTemplate : DbObjectBase, IMailTemplate
		{
			/// <summary>
			/// Each MailTemplate constructor clears and refills this collection from the database
			/// after Init has set the Id.
			/// </summary>
			private IMailTemplateTranslationCollection m_MyTranslations = new MailTemplateTranslationCollection();
		
			#region Constructor

			public MailTemplate()
			{
				Init("AV_Emails", "EmailId", "Name");
				InitTranslations();
			}

			public MailTemplate(int Id)
			{
				Init("AV_Emails", "EmailId", "Name", Id);
				InitTranslations();

			}

			public MailTemplate(DbObjectComposite DBObject)
			{
				Init(DBObject);
				InitTranslations();
			}

			private void InitTranslations()
			{
				m_MyTranslations.Clear();
				Query MyQuery = QueryFactory.GetQuery();

				DataTable MySchema = MyQuery.GetSchemaTable("AV_EmailContent");
				// The Id set by Init selects the rows. The row for each language becomes one
				// translation.
				string MyQueryString = "SELECT * FROM AV_EmailContent WHERE EmailId=" + Id ;
				
				IDataReader MyReader = MyQuery.GetReader(MyQueryString);
				while (MyReader.Read())
				{
					m_MyTranslations.Add(new MailTemplateTranslation(MySchema, MyReader));
				}
				MyReader.Close();
			}
			#endregion

			#region IMailTemplate Members

			public string Description
			{
				get { return m_MyDbObject["Description"].ValueAsString; }
				set { m_MyDbObject["Description"].Value = value; }
			}
			public IMailTemplateTranslationCollection Translations
			{
				get { return this.m_MyTranslations; }
				set { this.m_MyTranslations = value; }
			}

			#endregion

			protected override bool CanDelete()
			{
				if (Id == CONNECTION_MAILTEMPLATE_ID)
				{
					m_MyLastException = new Exception("Cannot remove the email to send the connection details");
					return false;
				}
				return base.CanDelete();
			}

			/// <summary>
			/// The base record is saved first so that Id is known. Each translation then gets that
			/// Id, and its row for the same email and language is deleted and inserted again. All
			/// of these statements run in one transaction.
			/// </summary>
			public override bool Save()
			{
				if (!base.Save())
                    return false;

				IEnumerator<IMailTemplateTranslation> MyEnumerator = Translations.GetEnumerator();
				QueryTransaction MyQueryTransaction = new QueryTransaction();
				while (MyEnumerator.MoveNext())
				{
					MyEnumerator.Current.MailTemplateId = Id;
					MyQueryTransaction.Add(string.Format("Delete From AV_EmailContent WHERE EmailId={0} AND LanguageId={1}",MyEnumerator.Current.MailTemplateId ,MyEnumerator.Current.LanguageId )  );
					MyQueryTransaction.Add( Query.GetInsertQuery("AV_EmailContent" ,((MailTemplateTranslation)MyEnumerator.Current).GetFields()) );
				}

				Query MyQuery  = QueryFactory.GetQuery();
				if(!MyQuery.Execute(MyQueryTransaction))
				{
					m_MyLastException = MyQuery.LastException;
					return false;
				}
				return true;
			}
		}
		#endregion

		#region MailTemplateTranslationCollection

		private class MailTemplateTranslationCollection : ExtendedListBase<IMailTemplateTranslation, IMailTemplateTranslationCollection>, IMailTemplateTranslationCollection
		{
			#region IMailTemplateTranslationCollection Members

			/// <summary>
			/// Lookups go through UniqueIdentifier, which is the LanguageId as a string. A new
			/// translation is added with blank fields from the AV_EmailContent schema and then
			/// fetched back by the same key.
			/// </summary>
			public IMailTemplateTranslation GetOrCreateTranslation(int LanguageId)
			{
				IMailTemplateTranslation MyTranslation = (IMailTemplateTranslation)GetFromUniqueIdentifier(LanguageId.ToString());
				if (MyTranslation != null)
					return MyTranslation;

				MyTranslation= new MailTemplateTranslation();
				MyTranslation.LanguageId = LanguageId;
				Add(MyTranslation);

				return (IMailTemplateTranslation)GetFromUniqueIdentifier(LanguageId.ToString());
			}

			#endregion
		}
		#endregion
	
		#region MailTemplateTranslation

		private class MailTemplateTranslation : IMailTemplateTranslation
		{
			#region Constructor

			/// <summary>
			/// Builds blank fields from the AV_EmailContent schema, for a translation that has no
			/// row yet.
			/// </summary>
			public MailTemplateTranslation()
			{
                Query MyQuery = QueryFactory.GetQuery();
                DataTable MySchema = MyQuery.GetSchemaTable("AV_EmailContent");
                m_MyFields = DbObjectFactory.GetDbFieldCollection(MySchema);  
			}

			/// <summary>
			/// Takes field values from the current row of an open reader. The caller moves and
			/// closes the reader.
			/// </summary>
			public MailTemplateTranslation( DataTable Schema, IDataReader Record)
			{
                m_MyFields = DbObjectFactory.GetDbFieldCollection(Schema, Record);
			}
			
			#endregion

			public IDbFieldCollection GetFields()
			{
				return m_MyFields;
			}

			#region IMailTemplateTranslation Members

			public int MailTemplateId
			{
				get{ return m_MyFields["EmailId"].ValueAsInt;}
				set{ m_MyFields["EmailId"].Value = value;}
			}

			public int LanguageId
			{
				get{ return m_MyFields["LanguageId"].ValueAsInt;}
				set{ m_MyFields["LanguageId"].Value = value;}
			}

			public string Subject
			{
				get 
				{
					return m_MyFields["Subject"].ValueAsString;
				}
				set
				{
					m_MyFields["Subject"].Value = value;
				}
			}
			public string Body
			{
				get
				{
					return m_MyFields["Body"].ValueAsString;
				}
				set
				{
					m_MyFields["Body"].Value =  value;
				}
			}

			public int Priority
			{
				get{ return m_MyFields["Priority"].ValueAsInt;}
				set{ m_MyFields["Priority"].Value = value;}
			}

			public bool IsHtml
			{
				get { return m_MyFields["isHtml"].ValueAsBool; }
				set { m_MyFields["isHtml"].Value = value; }
			}

			public bool IsReadReceipt
			{
				get { return m_MyFields["isReadReceipt"].ValueAsBool; }
				set { m_MyFields["isReadReceipt"].Value = value; }
			}

			public string Attachments
			{
				get { return m_MyFields["Attachments"].ValueAsString; }
				set { m_MyFields["Attachments"].Value = value; }
			}

		
			public System.Net.Mail.MailMessage ToMailMessage(ISyvonixVistaContext Context)
			{
				// The recipient address and name come from the context user, so nothing can be
				// built without one.
				if (Context.User == null)
				{
					m_MyLastException = new Exception("Cannot transform the object to a mail message because the user cannot be found in the context");
					return null;
				}

				System.Net.Mail.MailMessage MyMessage = new System.Net.Mail.MailMessage();
				// Subject and body are encoded as ISO-8859-1.
				MyMessage.SubjectEncoding = System.Text.Encoding.GetEncoding("iso-8859-1");
				MyMessage.BodyEncoding = System.Text.Encoding.GetEncoding("iso-8859-1");

				IInterpreter MyInterpreter = KeywordsInterpreterFactory.GetDefaultInterpreter();

				// The caller's context is used as the interpreter context, so its Input is
				// overwritten, first with the subject and then with the cleaned body.
				IContext MyTempContext1 = Context;
				MyTempContext1.Input = Subject;
				IContext MyRetour1 = MyInterpreter.Interpret(MyTempContext1);
				MyMessage.Subject = MyRetour1.Output.ToString();

				IContext MyTempContext2 = Context;
				MyTempContext2.Input = CleanBody(Body);
				IContext MyRetour2 = MyInterpreter.Interpret(Context);
				MyMessage.Body = MyRetour2.Output.ToString();
				MyMessage.IsBodyHtml = this.IsHtml;
				
				// The stored integer is cast directly to MailPriority. For example, a stored 0
				// becomes the enum member whose value is 0.
				MyMessage.Priority = (System.Net.Mail.MailPriority)this.Priority;

				AppSettings MySettings = AppSettings.GetInstance();

				// The configured sender is used as From, as Sender and as the only Reply-To
				// address.
				System.Net.Mail.MailAddress MySender = new System.Net.Mail.MailAddress(MySettings[AppSettings.eKey.EMLSenderAddress], MySettings[AppSettings.eKey.EMLSenderName]);
				MyMessage.From = MySender;
				MyMessage.Sender = MySender;
				MyMessage.ReplyToList.Clear();
				MyMessage.ReplyToList.Add(MySender);

				System.Net.Mail.MailAddress DestinationMailAddress = new System.Net.Mail.MailAddress(Context.User.Email, Context.User.Name);
				MyMessage.To.Add(DestinationMailAddress);

				// The Attachments field holds paths separated by semicolons. For example,
				// "a.pdf;;b.pdf" yields three parts, and the empty middle part is skipped. Paths
				// that do not exist on disk are skipped without an error.
				string[] MyAttachments = Attachments.Split(';');
				foreach (string MyAttachment in MyAttachments)
				{
					if (MyAttachment == string.Empty)
						continue;

					if (File.Exists(MyAttachment))
						MyMessage.Attachments.Add(new System.Net.Mail.Attachment(MyAttachment));
				}
				return MyMessage;
				
			}

			private string CleanBody(string Body)
			{
				// Removes these fixed substrings from the stored body before it is interpreted.
				string MyBody = Body.Replace("httpdummy:///", string.Empty);
				MyBody = MyBody.Replace("httDummy:///", string.Empty);
				MyBody = MyBody.Replace("richedit.aspx", string.Empty);
				MyBody = MyBody.Replace("%22", string.Empty);
				return MyBody;
			}

			#endregion

			#region IExtendedListItem Members

			/// <summary>
			/// Used as the key by GetFromUniqueIdentifier, so at most one translation per language
			/// can be found by lookup.
			/// </summary>
			public string UniqueIdentifier
			{
				get { return m_MyFields["LanguageId"].ValueAsString; }
			}

			#endregion

			private IDbFieldCollection m_MyFields;
			
			#region IExceptionnable Members

			public Exception LastException
			{
				get { return m_MyLastException; }
			}

			private Exception m_MyLastException;
			#endregion
	
		}
		#endregion

		#region MailPool

		private class MailPool : IMailPool
		{
			private struct PoolItem
			{
				public int UserId;
				public int EmailId;
			}

			/// <summary>
			/// Builds a key such as "12-3" for user 12 and template 3, so the same pair is queued
			/// only once.
			/// </summary>
			private string BuildKey( int userId, int emailId )
			{
				return userId.ToString() + "-" + emailId.ToString();
			}

			private enum eState
			{
				Stopped,
				Running
			}

			private eState _state;

			private IMailSender _mailSender = new MailSender();
			private HashList _pool = new HashList();

			private void Execute()
			{
				// A second call made while a pass is in progress returns at once, and so does a
				// call on an empty queue.
				if (_state == eState.Running || _pool.Count == 0)
					return;
				
				_state = eState.Running;
				
				// The pass works over a copy, so entries added during sending go to the live queue
				// and are not iterated here.
				HashList MyPool = _pool.GetCopy();

				Hashtable templates = new Hashtable();

				UserCollection MyUsersCollection = new UserCollection();

				for (int i=0, n = MyPool.Count; i<n; i++ )
				{
					PoolItem MyPoolItem = (PoolItem)MyPool[i];
					object obj = MyUsersCollection.GetObjectById( MyPoolItem.UserId);
					if (obj != null)
					{
						User MyUser = (User)obj;
						// Templates are loaded once per pass and cached by id, so many users of
						// one template cost one template load.
						if (!templates.ContainsKey(MyPoolItem.EmailId))
						{
							templates.Add(MyPoolItem.EmailId, MailFactory.GetMailTemplate(MyPoolItem.EmailId));
						}
						IMailTemplate MyTemplate = (IMailTemplate)templates[MyPoolItem.EmailId];
						if (MyTemplate != null)
						{
							string Title       = null;
							string Description = null;
							LogEvent.eType MyEventType = LogEvent.eType.Infos;
							if (_mailSender.Send(MyTemplate, MyUser))
							{
								Title = "Email '" + MyTemplate.Name + "'  successfully sent to " + MyUser.Name;
								Description = Title + "{" + MyUser.Email + "}";
								MyEventType = LogEvent.eType.Infos;
							}
							else
							{
								Title = "Cannot send the email '" + MyTemplate.Name + "' to " + MyUser.Name;
								Description = Title + "{" + MyUser.Email + "}";
								
								Description += _mailSender.LastException != null ?
											   "\r\n" + _mailSender.LastException.Message :
											   "\r\nUnknown error" ;

								MyEventType = LogEvent.eType.Warnings;
							}

							LogEvent.AddEvent(
													LogEvent.eLogFileType.Emailing,
													MyEventType,
													Title,
													Description,
													"DalnoVia.MailFactory.MailPool.Execute()",
													0,
													string.Empty );
						}
					}
					// Every processed entry is removed from the live queue, including those whose
					// user was not found or whose send failed. A failed send is only logged and is
					// not retried.
					_pool.Remove(MyPool.GetKey(i));
				}
				
				_state = eState.Stopped;
				// After the state is reset, a new pass runs to send any entries queued during this
				// one. It returns as soon as the queue is empty.
				Execute();
			}

			#region IMailPool Members

			public void Add(int userId, int emailId)
			{
				string MyItem = BuildKey(userId, emailId);
				if (_pool.ContainsKey(MyItem) == false)
				{
					PoolItem MyPoolItem = new PoolItem();
					MyPoolItem.UserId = userId;
					MyPoolItem.EmailId = emailId;
					_pool.Add(MyItem, MyPoolItem);
				}
			}

			public void Add(string[] userIds, int emailId)
			{
				foreach( string MyUserId in userIds)
				{
					// Each string id is converted with Converter.ToInt and queued under the same
					// template, with duplicates dropped by the single-pair Add.
					int MyId = MelveZo.Converter.ToInt(MyUserId);
					Add(MyId, emailId);
				}
			}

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
					_state = eState.Stopped;
					throw;
				}
			}

			#endregion
		}

		#endregion

	}
}
