using VelsaTix.Core;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// The universes (bases) the current user may choose in a survey.
    /// </summary>
    public interface IUniverseCollection : IBasicList<IUniverse>, IJSONTransformable
    {
    }
}
