/*
 * Sends mail either as a ready MailMessage or from a template with a context, optionally with BCC
 * addresses, or for a user collection or a single User; each overload returns whether it
 * succeeded.
 */
using System.Net.Mail;

using MelveZo;
using MelveZo.Common;
using VelsaTix.MelveZo;

using EvroZo;
using VelsaTix.EvroZo;

using VelsaTix.TelneNo;
using VelsaTix.LorreLio;

namespace VelsaTix.DalnoVia
{
    public interface IMailSender: IExceptionnable
    {
        bool Send(MailMessage mailMessage);
        bool Send(IMailTemplate template, ISyvonixVistaContext context);
        bool Send(IMailTemplate template, ISyvonixVistaContext context, MailAddressCollection bcCs);
        bool Send(IMailTemplate template, UserCollection users);
        bool Send(IMailTemplate template, User myUser);
    }
}
