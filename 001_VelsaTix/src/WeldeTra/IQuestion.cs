using System;
using System.Linq;
using MelveZo;
using TelneNo;
using EvnoTec;

namespace WeldeTra
{
    //Question
    //Description :
    //  Defines all properties for a question in the destination
    //  database for surveys
    /// <summary>
    /// Base interface for the Question object.
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IQuestion : IItem, IExtendedListItem, ICloneable<IQuestion>, IExceptionnable, IJSONTransformableVerbosable
    {
        /// <summary>
        /// Key is the unique variable name, and Shortcut is the path that gives direct access to
        /// the question.
        /// </summary>
        int Id
        {
            get;
            set;
        }

        /// <summary>
        ///  Variable use to indicate the indentaion that a question had in the Syvonix Admin activator
        /// </summary>
        int Indent
        {
            get;
            set;
        }

        /// <summary>
        /// Variable is a unique string as variable name for the concerned question
        /// </summary>
        string Key
        {
            get;
            set;
        }

        /// <summary>
        /// Type of question
        /// </summary>
        eQuestionType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Level of the question
        /// Enable to have some sub questions like in a matrix.
        /// </summary>
        int Level
        {
            // A question with Level above zero sits under its parent, as in a matrix, and
            // SubQuestions holds these child questions.
            get;
            set;
        }

        /// <summary>
        /// A short path enable to access directly on a question.
        /// name of the question
        /// </summary>
        string Shortcut
        {
            get;
            set;
        }

        /// <summary>
        /// Short name of the name
        /// short caption for index
        /// </summary>
        string ShortCaption
        {
            get;
            set;
        }

        /// <summary>
        /// Long name of the question
        /// </summary>
        string LongCaption
        {
            get;
            set;
        }

        /// <summary>
        /// Define one or many loop level
        /// </summary>
        string QuestionsInLoop
        {
            // Holds the loop levels for this question as a single string.
            get;
            set;
        }

        /// <summary>
        /// Used to remove the directories of its path
        /// </summary>
        string RemoveInPackage
        {
            get;
            set;
        }

        /// <summary>
        /// Collection of subquestion of the current question
        /// </summary>
        IQuestionCollection SubQuestions
        {
            get;
            set;
        }

        /// <summary>
        /// Collection of responses for the current question
        /// </summary>
        IResponseCollection Responses
        {
            get;
            set;
        }

        /// <summary>
        /// Calculated question associated to this item
        /// </summary>
        ICalculatedQuestion CalculatedQuestion
        {
            get;
            set;
        }

        /// <summary>
        /// Question's settings
        /// </summary>
        IQuestionSettings Settings
        {
            get;
            set;
        }

        /// <summary>
        /// ShortName of the hierarchical level to select when we listed available hierarchical
        /// questions
        /// </summary>
        string HierarchicalLevelKey
        {
            get;
            set;
        }


        /// <summary>
        /// Method to notified if a question has been renamed
        /// </summary>
        /// <returns>true, the question was renamed</returns>
        bool WasRenamed();

        /// <summary>
        /// Method to refresh the question data and responses from the database
        /// </summary>
        /// <returns>true if refresh success</returns>
        bool Refresh();

        /// <summary>
        /// Initializes the responses distribution of the question using
        /// this settings.
        /// </summary>
        /// <returns>true Settings were modified.</returns>
        bool InitResponsesDistribution();

        /// <summary>
        /// Checks if the question is completly in the specified survey's loop
        /// </summary>
        bool IsClosed();

        /// <summary>
        /// Creates a Vista profile question placed at the given crosstab position.
        /// </summary>
        DorreVan.ProfileQuestion ToAVSProfileQuestion(Analysis.XTab.eXTabProfileLocation Location);
        /// <summary>
        /// IsAJAXSpecific switches to the variant of the profile used by the AJAX front end.
        /// </summary>
        DorreVan.ProfileQuestion ToAVSProfileQuestion(Analysis.XTab.eXTabProfileLocation Location, bool IsAJAXSpecific);
      string ToXml();

      /// <summary>
      /// Passes the context by reference so the writer can update it while it writes.
      /// </summary>
      string ToXml(ref Analysis.XTab.IXTabDefinitionContext Context);
      /// <summary>
      /// Overrides the identifier used when the question is serialized.
      /// </summary>
      void SetUniqueIdentifier(string UniqueIdentifier);
        #region IJSONTransformable Members
      /// <summary>
      /// The settings control which members are written to the JSON.
      /// </summary>
      string ToJSON(JSONQuestionSettings JSONSettings);
      /// <summary>
      /// Returns the builder without finishing it, so callers can add more JSON before the output
      /// is produced.
      /// </summary>
      MelveZo.JSONBuilder GetJSONBuilder(JSONQuestionSettings JSONSettings);
        #endregion
    }
}
