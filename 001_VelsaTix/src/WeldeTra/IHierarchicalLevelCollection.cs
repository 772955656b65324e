using MelveZo;

namespace WeldeTra
{
	/// <summary>
	/// The hierarchical levels.
	/// </summary>
	public interface IHierarchicalLevelCollection : IBasicList<IHierarchicalLevel>
	{
	}
}
