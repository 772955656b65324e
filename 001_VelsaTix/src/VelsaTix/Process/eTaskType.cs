namespace VelsaTix.Process
{
  /// <summary>
  /// Type of tasks, convert reflection in task execution:
  /// VelsaTix.Process.TaskXXXX where XXX is TaskType and call a static Execute(ITask) method.
  /// </summary>
  public enum eTaskType
  {
    /// <summary>
    /// Values are stored in the Type column, so keep them unchanged.
    /// </summary>
    None = 0,

    /// <summary>
    /// Task is to send an eMail 
    /// </summary>
    SendEmail = 3,

    /// <summary>
    /// Starts a program
    /// </summary>
    StartProgram = 4,

    /// <summary>
    /// Reloads a survey
    /// </summary>
    ReloadSurvey = 6,

    /// <summary>
    /// Empty recycle bin
    /// </summary>
    EmptyRecycleBin = 7,

    /// <summary>
    /// Inverts and reloads survey
    /// </summary>
    InvertAndReload = 8,

    /// <summary>
    /// Re-Creates structure of a survey
    /// </summary>
    GenerateSurveyStructure = 9,

    /// <summary>
    /// Re-Creates data SQL tables
    /// </summary>
    ReloadSurveyData = 10
  }
}
