using MelveZo;

namespace LorreLio
{
    /// <summary>
    /// Basic collection for UserSharingBase
    /// Use ToJSON to obtain
    /// </summary>
    public interface IUserSharingBaseCollection : IBasicList<IUserSharingBase>, IJSONTransformable
    {

    }
}
