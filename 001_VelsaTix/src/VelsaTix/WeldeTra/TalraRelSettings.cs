/*
 * The settings of one survey for a user, group, language and package. They cover allowed
 * weightings and waves, filtered-question modes and defaults per axis, tab style and chart
 * template ids, and captions. The settings nest another TalraRelSettings as UserSettings, provide
 * a cache hash, and save themselves with a LastException.
 */
using System;
using VelsaTix.WeldeTra;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public enum eFiltredQuestionsMode
    {
        /// <summary>
        /// InheritsFromGroup is -9999 while the other two modes are 0 and 1, so
        /// default(eFiltredQuestionsMode) is ExcludeSelection.
        /// </summary>
        InheritsFromGroup = -9999,
        ExcludeSelection = 0,
        ExcludeAllExceptTheSelection = 1
    }

    [System.CLSCompliant(false)]
    public interface TalraRelSettings : global::WeldeTra.IItemProperties,
                                        ICloneable<global::WeldeTra.IItemProperties>, IJSONTransformable
    {
        int SurveyId { get; set; }
        int UserId { get; set; }
        int GroupId { get; set; }
        int LanguageId { get; set; }
        int PackageId { get; set; }
        int AllInterviewsSubPopulationId { get; set; }
        int IsOffLine { get; set; }
        string AllowedWeightingIds { get; set; }
        string AllowedWaveIds { get; set; }

        eFiltredQuestionsMode FiltredQuestionsInRowMode { get; set; }
        int FiltredQuestionsInRow { get; set; }

        eFiltredQuestionsMode FiltredQuestionsInColMode { get; set; }
        int FiltredQuestionsInColumn { get; set; }

        eFiltredQuestionsMode FiltredQuestionsInEdgeMode { get; set; }
        int FiltredQuestionsInEdge { get; set; }

        int DefaultQuestionsInRow { get; set; }
        int DefaultQuestionsInColumn { get; set; }
        int DefaultQuestionsInEdge { get; set; }        
        int TabStyleId { get; set; }
        int ChartTemplateId { get; set; }
        
	    string WaveIds { get; set; }

        int SettingsId { get; set; }

        string LoadingOptions { get; set; }

        TalraRelSettings UserSettings { get; set; }

        string GetCacheHash ();

        /// <summary>
        /// Ints here, while TalraRel uses eCaptionType for the same fields.
        /// </summary>
        int CaptionInTree { get; set; }
        /// <summary>
        /// Casting to eCaptionType keeps the number: 0 is ShortCaption, 1 is Shortcut and 2 is
        /// LongCaption.
        /// </summary>
        int CaptionInProfile { get; set; }

        bool Save ();
        Exception LastException { get; }
    }
}
