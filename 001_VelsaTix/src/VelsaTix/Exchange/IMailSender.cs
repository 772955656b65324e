namespace VelsaTix.Exchange
{
  using System.Net.Mail;
  using Survey.Scripting;
  using User;

  /// <summary>
  /// Sends mail and returns false on failure, with the cause available through IExceptionnable.
  /// When the scripting context is null, tokens in the template are left as they are. The bcCs
  /// overload adds blind-copy recipients.
  /// </summary>
  public interface IMailSender : Core.IExceptionnable
  {
    /// <summary>
    /// Sends the specified mail message.
    /// </summary>
    /// <param name="mailMessage">The mail message.</param>
    /// <returns></returns>
    bool Send(MailMessage mailMessage);

    /// <summary>
    /// Sends the specified template.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <param name="evroZoContext">Context to use for token interpretation. If null then no replacement occures</param>
    /// <returns></returns>
    bool Send(IMailTemplate template, IEvroZoContext evroZoContext);

    /// <summary>
    /// Sends the specified template.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <param name="evroZoContext">Context to use for token interpretation. If null then no replacement occures</param>
    /// <param name="bcCs">The bcCs.</param>
    /// <returns></returns>
    bool Send(IMailTemplate template, IEvroZoContext evroZoContext, MailAddressCollection bcCs);

    /// <summary>
    /// Sends the specified template to the specified users.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <param name="users">The users.</param>
    /// <returns></returns>
    bool Send(IMailTemplate template, IUserCollection users);

    /// <summary>
    /// Sends the specified template to the specified user.
    /// </summary>
    /// <param name="template">The template.</param>
    /// <param name="myUser">My user.</param>
    /// <returns></returns>
    bool Send(IMailTemplate template, IUser myUser);
  }
}
