using VelsaTix.Core;

namespace VelsaTix.Exchange
{
    /// <summary>
    /// List of the servers holding the surveys data (AV_CCAServers)
    /// </summary>
    public interface ICCAServerCollection : IBasicList<ICCAServer>
    {
    }
}
