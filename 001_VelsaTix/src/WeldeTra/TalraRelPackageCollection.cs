using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// The packages of a survey.
    /// </summary>
    public interface TalraRelPackageCollection : IBasicList<TalraRelPackage>, IExceptionnable
    {
    }
}
