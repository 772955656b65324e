using System;
using EvroZo;
using MelveZo;
using System.Net.Mail;
using DalnoVia;
using LorreLio;


namespace DalnoVia
{
    /// <summary>
    /// Every Send overload returns a bool for success. Details of a failure are reported through
    /// IExceptionnable.
    /// </summary>
    public interface IMailSender : IExceptionnable
    {
        
        /// <summary>
        /// Sends the specified message.
        /// </summary>
        /// 
        /// <param name="MailMessage">A <see cref="T:System.Net.Mail.MailMessage"/> containing the message to send.
        ///                 </param><exception cref="T:System.ArgumentNullException">
        ///   <paramref name="MailMessage"/> is null.
        /// </exception><exception cref="T:System.ArgumentException">
        ///   <paramref name="MailMessage"/> does not specify the sender.-or-message.To, message.CC, and message.Bcc are empty.-or-One or more recipients in the message is rejected by the server.
        /// </exception><exception cref="T:System.Net.Mail.SmtpFailedRecipientException">
        ///   The <see cref="P:System.Net.Mail.SmtpClient.DeliveryMethod"/> property is set to PickupDirectoryFromIis.-or-The message could not be delivered to one or more of the recipients in message.
        /// </exception><exception cref="T:System.NotSupportedException">
        ///   An environment variable that SMTP requires to deliver mail is missing.-or-The client and server are unable to communicate because of mismatched protocol settings or an unrecognized domain name.-or-The client or server does not support one of the delivery options specified in the <see cref="F:System.Net.Mail.MailPriority"/> enumeration.
        /// </exception><exception cref="T:System.InvalidOperationException">
        ///   SMTP is not configured.
        /// </exception>
        bool Send(MailMessage MailMessage);

        /// <summary>
        /// These overloads build the message from a template, either for a context or for explicit
        /// users.
        /// </summary>
        bool Send(IMailTemplate Template, ISyvonixVistaContext Context);

        /// <summary>
        /// The BCC recipients are added to the message built from the context.
        /// </summary>
        bool Send(IMailTemplate Template, ISyvonixVistaContext Context, MailAddressCollection BCCs);

        bool Send(IMailTemplate Template, UserCollection Users);


        bool Send(IMailTemplate Template, User MyUser);
    }
}
