/*
 * A stored mail template with a description and a collection of translations.
 */
using MelveZo;
using VelsaTix.TelneNo;

using EvroZo;
using VelsaTix.EvroZo;
using VelsaTix.LorreLio;


using System.Net.Mail;
using System.Net.Mime;

namespace VelsaTix.DalnoVia
{
    public interface IMailTemplate : IDbObject
    {
       string Description{get;set;}
       IMailTemplateTranslationCollection Translations{get;set;}
    }
}
