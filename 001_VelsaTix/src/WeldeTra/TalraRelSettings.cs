/*
 * Declares the settings for a survey. They join survey, user, group, language, package and
 * settings ids with allowed weighting and wave id strings, a filtered-question mode and value per
 * axis, default questions per axis, tab style and chart template ids, and loading options.
 * UserSettings holds another settings object of the same type, so settings can nest. Save reports
 * success as a bool, LastException exposes an exception, and GetCacheHash gives a hash of the
 * settings that change the structure. The settings collection can write itself to XML.
 */
using System;
using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// InheritsFromGroup is -9999, far from the two selection modes at 0 and 1, so it never takes
    /// the value of a real mode.
    /// </summary>
    public enum eFiltredQuestionsMode
    {
        InheritsFromGroup = -9999,
        ExcludeSelection = 0,
        ExcludeAllExceptTheSelection = 1
    }

    /// <summary>
    /// CLSCompliant(false) turns off the compiler's CLS checks for this interface; the collection
    /// below carries the same mark.
    /// </summary>
    [CLSCompliant(false)]
    public interface TalraRelSettings : IItemProperties, ICloneable<IItemProperties>, IJSONTransformable
    {
        int SurveyId
        {
            get;
            set;
        }

        int UserId
        {
            get;
            set;
        }

        int GroupId
        {
            get;
            set;
        }

        int LanguageId
        {
            get;
            set;
        }

        int PackageId {
            get;
            set;
        }

        int AllInterviewsSubPopulationId
        {
            get;set;
        }

        /// <summary>
        /// IsOffLine is an int, not a bool, so it can hold more than two states.
        /// </summary>
        int IsOffLine
        {
            get;
            set;
        }

        /// <summary>
        /// Allowed weighting and wave ids are stored as strings, separate from the WaveIds property
        /// further down.
        /// </summary>
        string AllowedWeightingIds
        {
            get;
            set;
        }

        string  AllowedWaveIds
        {
            get;set;
        }

        /// <summary>
        /// Rows, columns and edges each pair a mode with an int value, for example
        /// FiltredQuestionsInRowMode with FiltredQuestionsInRow, so three pairs must be kept in
        /// step.
        /// </summary>
        eFiltredQuestionsMode FiltredQuestionsInRowMode
        {
            get;
            set;
        }

        int FiltredQuestionsInRow
        {
            get;
            set;
        }

        eFiltredQuestionsMode FiltredQuestionsInColMode
        {
            get;
            set;
        }
        
        int FiltredQuestionsInColumn {
            get;
            set;
        }

        eFiltredQuestionsMode FiltredQuestionsInEdgeMode {
            get;
            set;
        }

        int FiltredQuestionsInEdge {
            get;
            set;
        }

        int DefaultQuestionsInRow
        {
            get;
            set;
        }

        int DefaultQuestionsInColumn
        {
            get;
            set;
        }

        int DefaultQuestionsInEdge {
            get;
            set;
        }

        int TabStyleId
        {
            get;
            set;
        }

        int ChartTemplateId
        {
            get;
            set;
        }

        string WaveIds
        {
            get;
            set;
        }

        int SettingsId {
            get;
            set;
        }

        string LoadingOptions {
            get;
            set;
        }

        /// <summary>
        /// UserSettings is itself a TalraRelSettings, so user-level settings use the same members
        /// as group-level ones.
        /// </summary>
        TalraRelSettings UserSettings {
            get;
            set;
        }

        bool Save();

        /// <summary>
        /// Cache hash of the settings that change the survey structure generated.
        /// </summary>
        string GetCacheHash();

        Exception LastException {
            get;
        }
    }

    [CLSCompliant(false)]
    public interface TalraRelSettingsCollection : IBasicList<TalraRelSettings>
    {
        /// <summary>
        /// Serializes the whole collection to an XML string.
        /// </summary>
        string ToXml();
    }
}
