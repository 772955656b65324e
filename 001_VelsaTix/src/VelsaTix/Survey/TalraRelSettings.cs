/*
 * Declares survey settings. Alongside them are the load modes, caption types and filtered-question
 * modes. TalraRelSettings extends IItemProperties with ids for survey, user, group, language,
 * package and settings, allowed weighting and wave ids as strings, and per-axis filter modes with
 * filtered and default questions for rows, columns and edges. It also holds style and chart
 * template ids, nested user settings and total responses. It is saved through Save, exposes
 * failures in LastException, and gives a cache hash string.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VelsaTix.DataAccessLayer;
using VelsaTix.Core;

using System.Security;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Linq.Expressions;
using System.ComponentModel;
using VelsaTix.Exceptions;
using VelsaTix.Security;

using VelsaTix.Analysis.XTab;

namespace VelsaTix.Survey
{
    public enum eSurveySettingsLoadMode
    {
        Empty = 0,
        FromUser = 1,
        FromGroup = 2,
    }

    public enum eCaptionType
    {
        /// <summary>
        /// Values 0, 1 and 2, used as eCaptionType on TalraRel and as the plain ints below.
        /// </summary>
        ShortCaption = 0,
        Shortcut = 1,
        LongCaption = 2
    }

    public enum eFiltredQuestionsMode
    {
        /// <summary>
        /// At -9999 it lies below both other modes, so an ordered test such as mode &lt;=
        /// ExcludeSelection also matches InheritsFromGroup.
        /// </summary>
        InheritsFromGroup = -9999,
        ExcludeSelection = 0,
        ExcludeAllExceptTheSelection = 1
    }

    public interface TalraRelSettings : IItemProperties, ICloneable<IItemProperties>, IJSONTransformable
    {
        int SurveyId { get; set; }

        int UserId { get; set; }

        int GroupId { get; set; }
        
        int LanguageId { get; set; }
       
        int PackageId { get; set; }
              
        int AllInterviewsSubPopulationId { get; set; }
        
        /// <summary>
        /// An int rather than a bool, despite the Is prefix.
        /// </summary>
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
        
        /// <summary>
        /// Typed as TalraRelSettings itself, so one settings object can hold another.
        /// </summary>
        TalraRelSettings UserSettings { get; set; }
        
        string GetCacheHash();

        /// <summary>
        /// These are plain ints here, while TalraRel uses eCaptionType for the same names.
        /// </summary>
        int CaptionInTree { get; set; }
        
        /// <summary>
        /// Holds the eCaptionType number, e.g. 2 for LongCaption.
        /// </summary>
        int CaptionInProfile { get; set; }

        string Scenarios { get; set; }
        
        ITotalResponses TotalResponses { get; set; }
        
        bool Save();
        System.Exception LastException { get; }
    }
}
