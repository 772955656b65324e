namespace VelsaTix.Exchange
{
  /// <summary>
  /// Rules for an import. When ImportSurveyAndUsers is false, only respondents are imported and the
  /// per-entity rules have no effect. Survey, Weightings, ScheduledTasks and SurveySettings only
  /// allow or block; the other rules also carry an ImportMode for entities that already exist.
  /// SharingPermission and ResharingPermission hold the defaults applied to imported data. Call
  /// ValidateOptions before saving.
  /// </summary>
  public interface IImportOptions : Core.IExceptionnable
  {
    /// <summary>
    /// Gets a value indicating whether to import surveys and users.
    /// * true : survey & users
    /// * false : respondents only
    /// </summary>
    bool ImportSurveyAndUsers { get; }

    /// <summary>
    /// if true, survey is created or editd
    ///   Sharing / Resharing is also set @Survey editing, can be true if Survey exist (no overide on sharing)
    /// if false, only respondents are imported
    /// </summary>
    bool OverrideSurveyData { get; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the survey.
    /// </summary>
    /// <value>The survey import mode.</value>
    IImportOptionsRuleBase Survey { get; set; }

    /// <summary>
    /// Gets or sets value indicating whether and how to import the portfolios.
    /// </summary>
    /// <value>
    /// The portfolios import mode.
    /// </value>
    IImportOptionsRule Portfolios { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the profile questions.
    /// </summary>
    /// <value>
    ///   The profile questions import mode.
    /// </value>
    IImportOptionsRule ProfileQuestions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the subpopulations.
    /// </summary>
    /// <value>
    /// 
    /// The subpopulations import mode.
    /// </value>
    IImportOptionsRule SubPopulations { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the calculated questions.
    /// </summary>
    /// <value>
    /// The calculations import mode.
    /// </value>
    IImportOptionsRule CalculatedQuestions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the weightings.
    /// </summary>
    /// <value>The weightings import mode.</value>
    IImportOptionsRuleBase Weightings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the packages.
    /// </summary>
    /// <value>The packages import mode.</value>
    IImportOptionsRule Packages { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the scheduled tasks.
    /// </summary>
    /// <value>The scheduled tasks import mode.</value>
    IImportOptionsRuleBase ScheduledTasks { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the tab styles.
    /// </summary>
    /// <value>The tab styles import mode.</value>
    IImportOptionsRule TabStyles { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the chart templates.
    /// </summary>
    /// <value>The chart templates import mode.</value>
    IImportOptionsRule ChartTemplates { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the cross tabulation settings.
    /// </summary>
    /// <value>The cross tabulation settings import mode.</value>
    IImportOptionsRule XTabSettings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether and how to import the survey settings.
    /// </summary>
    /// <value>
    /// 
    /// The survey settings import mode.
    /// </value>
    IImportOptionsRuleBase SurveySettings { get; set; }


    /// <summary>
    /// Gets or sets the default sharing permission.
    /// </summary>
    /// <value>The default sharing permission.</value>
    int SharingPermission { get; set; }

    /// <summary>
    /// Gets or sets the default resharing permission.
    /// </summary>
    /// <value>The default resharing permission.</value>
    int ResharingPermission { get; set; }

    /// <summary>
    /// To check before save
    /// </summary>
    bool ValidateOptions();
  }
}
