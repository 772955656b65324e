namespace VelsaTix.Exchange
{
  using System;
  using Core;
  using DataAccessLayer;

  /// <summary>
  /// Mail template: a description plus one translation per language. Each translation holds its own
  /// subject, body, priority, HTML flag and read-receipt flag.
  /// </summary>
  public interface IMailTemplate : IDbObject, IExceptionnable, IMd5
  {
    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    String Description { get; set; }

    /// <summary>
    /// Gets or sets the translations.
    /// </summary>
    /// <value>The readonly translations.</value>
    IMailTemplateTranslationCollection Translations { get; set; }
  }

  /// <summary>
  /// Attachments is a single string rather than a list. ToMailMessage runs the scripting context
  /// over the text to build the message.
  /// </summary>
  public interface IMailTemplateTranslation : IExtendedListItem, IExceptionnable
  {
    /// <summary>
    /// Gets or sets the mail template id.
    /// </summary>
    /// <value>The mail template id.</value>
    int MailTemplateId { get; set; }

    /// <summary>
    /// Gets or sets the language id.
    /// </summary>
    /// <value>The language id.</value>
    int LanguageId { get; set; }

    /// <summary>
    /// Gets or sets the subject.
    /// </summary>
    /// <value>The subject.</value>
    string Subject { get; set; }

    /// <summary>
    /// Gets or sets the body.
    /// </summary>
    /// <value>The body.</value>
    string Body { get; set; }

    /// <summary>
    /// Gets or sets the priority.
    /// </summary>
    /// <value>The priority.</value>
    int Priority { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is HTML.
    /// </summary>
    /// <value><c>true</c> if this instance is HTML; otherwise, <c>false</c>.</value>
    bool IsHtml { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is read receipt.
    /// </summary>
    /// <value><c>true</c> if this instance is read receipt; otherwise, <c>false</c>.</value> 
    bool IsReadReceipt { get; set; }

    /// <summary>
    /// Gets or sets the attachments.
    /// </summary>
    /// <value>The attachments.</value>
    string Attachments { get; set; }

    /// <summary>
    /// To mail message.
    /// </summary>
    /// <param name="evroZoContext">The syvonix scripting context.</param>
    /// <returns></returns>
    System.Net.Mail.MailMessage ToMailMessage(Survey.Scripting.IEvroZoContext evroZoContext);
  }

  /// <summary>
  /// GetOrCreateTranslation never returns a missing entry: when no translation exists for the
  /// language, it creates one.
  /// </summary>
  public interface IMailTemplateTranslationCollection : IExtendedList<IMailTemplateTranslation, IMailTemplateTranslationCollection>
  {
    /// <summary>
    /// Return (or else create) the mail template translation in the specified language
    /// </summary>
    /// <param name="languageId">The language id.</param>
    /// <returns></returns>
    IMailTemplateTranslation GetOrCreateTranslation(int languageId);
  }
}
