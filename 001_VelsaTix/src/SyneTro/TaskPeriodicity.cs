using MelveZo;

namespace SyneTro
{
  /// <summary>
  /// Frequence of a task execution
  /// </summary>
  public enum eTaskFrequence
  {
    /// <summary>
    /// None is 0, which means the task has no recurring schedule.
    /// </summary>
    None = 0,
    Month = 1,
    Week = 2,
    Day = 3,
    Minute = 4
  }

  /// <summary>
  /// Periodicity of a task
  /// </summary>
  public interface ITaskPeriodicity : IXMLTransformable
  {
    /// <summary>
    /// Frequence decides which of Day, WeekDay, Hour and Minute are used. For example, Week uses
    /// WeekDay together with Hour and Minute.
    /// </summary>
    eTaskFrequence Frequence
    {
      get;
      set;
    }

    int Day
    {
      get;
      set;
    }

    int WeekDay
    {
      get;
      set;
    }

    int Hour
    {
      get;
      set;
    }

    int Minute
    {
      get;
      set;
    }
  }
}
