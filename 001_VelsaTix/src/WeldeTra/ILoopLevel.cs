using MelveZo;

namespace WeldeTra
{
  /// <summary>
  /// Structure of a LoopLevel
  /// </summary>
  public interface ILoopLevel : IJSONTransformable, IMD5
{
    /// <summary>
    /// QuestionsInLevel lists, in one string, the questions that fall in this loop.
    /// </summary>
    int Id { get; }
    string Caption { get; }
    string QuestionsInLevel { get; }
    string ToXml();
	}
}
