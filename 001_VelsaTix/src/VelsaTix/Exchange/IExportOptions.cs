namespace VelsaTix.Exchange
{
  /// <summary>
  /// Flags for what an export writes. ValidateOptions may overwrite inconsistent flags with
  /// defaults, so read them again after calling it. ExportSurveyAndUsers decides whether the survey
  /// and its users go into the output at all.
  /// </summary>
  public interface IExportOptions : Core.IXmlTransformable, Core.IExceptionnable
  {
    /// <summary>
    /// Gets or sets a value indicating whether to export the portfolios.
    /// </summary>
    /// <value><c>true</c> if portfolios should be exported; otherwise, <c>false</c>.</value>
    bool Portfolios { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export the profile questions.
    /// </summary>
    /// <value>
    /// <c>true</c> if  questions should be exported; otherwise, <c>false</c>.
    /// </value>
    bool ProfileQuestions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export the sub populations.
    /// </summary>
    /// <value>
    /// <c>true</c> if  sub populations should be exported; otherwise, <c>false</c>.
    /// </value>
    bool SubPopulations { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export the calculated questions.
    /// </summary>
    /// <value>
    /// <c>true</c> if  calculated questions should be exported; otherwise, <c>false</c>.
    /// </value>
    bool CalculatedQuestions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export weightings.
    /// </summary>
    /// <value>
    /// <c>true</c> if  weightings should be exported; otherwise, <c>false</c>.
    /// </value>
    bool Weightings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export packages.
    /// </summary>
    /// <value>
    /// <c>true</c> if  packages should be exported; otherwise, <c>false</c>.
    /// </value>
    bool Packages { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export scheduled tasks.
    /// </summary>
    /// <value>
    /// <c>true</c> if  scheduled tasks should be exported; otherwise, <c>false</c>.
    /// </value>
    bool ScheduledTasks { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export tab styles.
    /// </summary>
    /// <value>
    /// <c>true</c> if  tab styles should be exported; otherwise, <c>false</c>.
    /// </value>
    bool TabStyles { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export chart templates.
    /// </summary>
    /// <value>
    /// <c>true</c> if  chart templates should be exported; otherwise, <c>false</c>.
    /// </value>
    bool ChartTemplates { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export cross tabulation settings.
    /// </summary>
    /// <value>
    /// <c>true</c> if cross tabulation settings should be exported; otherwise, <c>false</c>.
    /// </value>
    bool XTabSettings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export survey settings.
    /// </summary>
    /// <value>
    /// <c>true</c> if  survey settings should be exported; otherwise, <c>false</c>.
    /// </value>
    bool SurveySettings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to export surveys and users.
    /// </summary>
    /// <value>
    /// <c>true</c> if surveys and users should be exported; otherwise, <c>false</c>.
    /// </value>
    bool ExportSurveyAndUsers { get; set; }

    /// <summary>
    /// Validates the export options and update properties with default values if value is inconsistent.
    /// </summary>
    bool ValidateOptions();
  }
}
