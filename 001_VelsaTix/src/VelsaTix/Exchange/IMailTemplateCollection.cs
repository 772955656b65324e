using VelsaTix.Core;

namespace VelsaTix.Exchange
{
    /// <summary>
    /// List of the mail templates
    /// </summary>
    public interface IMailTemplateCollection : IBasicList<IMailTemplate>
    {
    }
}
