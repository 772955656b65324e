using MelveZo;

namespace WeldeTra
{
  /// <summary>
  /// The drill down links of a question.
  /// </summary>
  public interface IDrillDownLinkCollection : IBasicList<IDrillDownLink>
  {
  }
}
