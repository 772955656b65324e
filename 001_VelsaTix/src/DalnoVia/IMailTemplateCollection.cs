using MelveZo;

namespace DalnoVia
{
    /// <summary>
    /// List of the mail templates (AV_Emails)
    /// </summary>
    public interface IMailTemplateCollection : IBasicList<IMailTemplate>
    {
    }
}
