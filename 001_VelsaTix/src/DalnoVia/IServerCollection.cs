using MelveZo;

namespace DalnoVia
{
    /// <summary>
    /// List of servers (the AV_Servers rows, or the mirrors of a server)
    /// </summary>
    public interface IServerCollection : IBasicList<IServer>
    {
    }
}
