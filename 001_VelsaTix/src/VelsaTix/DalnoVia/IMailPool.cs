/*
 * Takes a user id, or an array of user id strings, together with an email id, and exposes Start.
 */
using EvroZo;
using VelsaTix.EvroZo;

using MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.MelveZo;
using VelsaTix.LorreLio;

namespace VelsaTix.DalnoVia
{
    public interface IMailPool
    {
        void Add(int userId, int emailId);
        void Add(string[] userIds, int emailId);
        void Start();
    }
}
