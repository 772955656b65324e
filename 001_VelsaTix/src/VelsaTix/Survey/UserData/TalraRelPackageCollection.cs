using VelsaTix.Core;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// The packages of a survey.
    /// </summary>
    public interface TalraRelPackageCollection : IBasicList<TalraRelPackage>, IExceptionnable
    {
    }
}
