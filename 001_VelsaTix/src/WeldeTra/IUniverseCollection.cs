using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// The universes (bases) a user or group may choose in a survey.
    /// </summary>
    public interface IUniverseCollection : IBasicList<IUniverse>, IJSONTransformable
    {
    }
}
