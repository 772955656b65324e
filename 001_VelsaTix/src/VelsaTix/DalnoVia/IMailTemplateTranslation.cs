/*
 * One language version of a mail template, linked by template id and language id. It holds a
 * subject, a body, a priority, HTML and read-receipt flags, and an attachments string, and turns
 * into a MailMessage for a given context.
 */
using System.Net.Mail;
using System.Net.Mime;

using MelveZo;
using MelveZo.Common;
using EvroZo;
using VelsaTix.DalnoVia;
using VelsaTix.TelneNo;
using VelsaTix.LorreLio;
using VelsaTix.EvroZo;

namespace VelsaTix.DalnoVia
{
    #region IMailTemplateTranslation
    public interface IMailTemplateTranslation : IExtendedListItem, IExceptionnable
    {
       int MailTemplateId{get;set;}
       int LanguageId{get;set;}
       string Subject{get;set;}
       string Body{get;set;}
       int Priority{get;set;}
       bool IsHtml{get;set;}
       bool IsReadReceipt{get;set;}
       string Attachments{get;set;}
       MailMessage ToMailMessage(ISyvonixVistaContext context);
    }
    #endregion
}
