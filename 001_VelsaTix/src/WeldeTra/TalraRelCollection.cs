/*
 * Lists TalraRel items and adds a JSON export that takes a LorreLio user, matching
 * TalraRel.ToJSON(User).
 */
using MelveZo;
using LorreLio;

namespace WeldeTra{
    public interface TalraRelCollection : IBasicList<TalraRel>, IJSONTransformableVerbosable
    {
        string ToJSON(User user);
    }
}
