using VelsaTix.Core;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// The weightings of a survey.
    /// </summary>
    public interface IWeightingCollection : IBasicList<IWeighting>, IJSONTransformable
    {
    }
}
