using System.Net.Mail;
using MelveZo;
using TelneNo;
using EvroZo;
using DorreVan;

namespace DalnoVia
{
    /// <summary>
    /// Structure of an IMailTemplate used as structure for the table MailTemplate
    /// </summary>
    public interface IMailTemplate : IDbObject
    {
        /// <summary>
        /// The translations are kept per language, and each one carries its own subject and body.
        /// </summary>
        string Description
        {
            get;
            set;
        }

        IMailTemplateTranslationCollection Translations
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Structure of an IMailTemplateTranslation used as structure for the table MailTemplateTranslation
    /// </summary>
    public interface IMailTemplateTranslation : IExtendedListItem, IExceptionnable
    {
		/// <summary>
		/// MailTemplateId links the translation back to its parent template.
		/// </summary>
		int MailTemplateId
        {
            get;
            set;
        }

        int LanguageId
        {
          get;
          set;
        }

		string Subject
		{
			get;
			set;
		}

		string Body
		{
			get;
			set;
		}

		/// <summary>
		/// Priority is a plain int, so its mapping to a mail priority is left to the
		/// implementation.
		/// </summary>
		int Priority
		{
			get;
			set;
		}

        /// <summary>
        /// Selects whether Body is sent as HTML or as plain text.
        /// </summary>
        bool IsHtml
        {
            get;
            set;
        }

        /// <summary>
        /// Flag if a read receipt for the email being sent is required
        /// </summary>
        bool IsReadReceipt
        {
            get;
            set;
        }

        /// <summary>
        /// All attachments are held in a single string.
        /// </summary>
        string Attachments
        {
          set;
          get;
        }

        /// <summary>
        /// Builds the mail message of this translation for the specified context
        /// </summary>
        /// <param name="Context">Context used to build the message</param>
        System.Net.Mail.MailMessage ToMailMessage(ISyvonixVistaContext Context);
    }

  /// <summary>
  /// Collection of IMailTemplateTranslation
  /// </summary>
    public interface IMailTemplateTranslationCollection : IExtendedList<IMailTemplateTranslation, IMailTemplateTranslationCollection>
    {
        /// <summary>
        /// Retrieves the specified translation by its language id.
        /// If the corresponding translation doesn't exist, it's created
        /// in this collection.
        /// </summary>
        /// <param name="LanguageId">Language Id of the wanted translation. If equal -1 method returns default language</param>
        /// <returns>Mail template translation correponding to this language Id</returns>
        IMailTemplateTranslation GetOrCreateTranslation(int LanguageId);
    }
}
