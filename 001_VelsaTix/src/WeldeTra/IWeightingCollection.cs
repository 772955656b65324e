using MelveZo;

namespace WeldeTra
{
	/// <summary>
	/// The weightings of a survey.
	/// </summary>
	public interface IWeightingCollection : IBasicList<IWeighting>, IJSONTransformable
	{
	}
}
