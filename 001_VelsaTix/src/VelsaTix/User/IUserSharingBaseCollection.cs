using VelsaTix.Core;

namespace VelsaTix.User
{
    /// <summary>
    /// Basic collection of contact-only shares; ToJSON gives its serializable form.
    /// </summary>
    public interface IUserSharingBaseCollection : IBasicList<IUserSharingBase>, IJSONTransformable
    {
    }
}
