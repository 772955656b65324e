using MelveZo;

namespace WeldeTra
{
	/// <summary>
	/// The hierarchical rule templates.
	/// </summary>
	public interface IHierarchicalRuleTemplateCollection : IBasicList<IHierarchicalRuleTemplate>
	{
	}
}
