using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// The scenarios of a survey.
    /// </summary>
    public interface IScenarioCollection : IBasicList<IScenario>, IExceptionnable
    {
    }
}
