/*
 * Column names for a package row that ties a group, survey and user to a chosen language,
 * subpopulations, weighting, universe, waves, tab style, chart template and settings, plus
 * question filters and default questions.
 */
namespace VelsaTix.DataAccessLayer.Schemas
{
    /// <summary>
    /// Defines the database column names of the group survey packages table.
    /// </summary>
    public interface IGroupSurveyPackagesTable : ITableSchemaBaseInternalEntityName
    {
        string GroupId { get; }

        string SurveyId { get; }

        string UserId { get; }

        string PackageId { get; }

        string LanguageId { get; }

        string AllInterviewSubpopulationId { get; }

        string SelectedSubpopulationId { get; }

        string WeightingId { get; }

        string UniverseId { get; }

        string IsOffline { get; }

        /// <summary>
        /// Each placement (row, column or edge) has a mode column and a question list column, kept
        /// as adjacent pairs.
        /// </summary>
        string FiltredQuestionsInRowMode { get; }

        string FiltredQuestionsInRow { get; }
        
        string FiltredQuestionsInColMode { get; }
        
        string FiltredQuestionsInCol { get; }
        
        string FiltredQuestionsInEdgeMode { get; }
        
        string FiltredQuestionsInEdge { get; }

        string DefaultQuestionsInRow { get; }
        
        string DefaultQuestionsInColumn { get; }

        string DefaultQuestionsInEdge { get; }

        /// <summary>
        /// AllowedWeightings and AllowedWaves sit beside the single WeightingId and WaveIds
        /// columns.
        /// </summary>
        string AllowedWeightings { get; }
        
        string LevelId { get; }

        string WaveIds { get; }
        
        string AllowedWaves { get; }
        
        string TabStyleId { get; }
        
        string ChartTemplateId { get; }
        
        string SettingsId { get; }
        
        string LoadingOptions { get; }

        string CaptionInTree { get; }
        string CaptionInProfile { get; }

        string Scenarios { get; }
        string TotalResponses { get; }
    }
}
