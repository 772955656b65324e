/*
 * Defines the survey contract. TalraRel carries the CCA survey and server ids, the storage type,
 * caption styles for profile and tree, the languages and default language, the description, and
 * don't-know/not-asked display flags. It can add, remove and reorder data sources, reload, mark
 * last use and read the survey state. Each TalraRelLanguage has an id, name, abbreviation and
 * visibility flag, and the language collection looks languages up by id.
 */
using MelveZo;

namespace WeldeTra
{
    public enum eCaptionType
    {
        ShortCaption = 0, 
        Shortcut, 
        LongCaption
    }

    /// <summary>
    /// QES is 0 and SQL is 4, so integers 1 to 3 cast to this enum give values with no named
    /// member.
    /// </summary>
    public enum eDataStorageType
    {
        QES = 0, 
        SQL = 4
    }

    public interface TalraRel : TelneNo.IDbObject, MelveZo.IExceptionnable, IMD5, IJSONTransformableVerbosable
    {
        int CCASurveyId {
            get;
            set;
        }

        eDataStorageType DataStorageType {
            get;
            set;
        }

        int CCAServerId {
            get;
            set;
        }

        int ServerId
        {
            get;
            set;
        }

        /// <summary>
        /// CaptionInProfile and CaptionInTree are separate, so the profile and the tree can show
        /// different caption types, for example LongCaption in one and Shortcut in the other.
        /// </summary>
        eCaptionType CaptionInProfile {
            get;
            set;
        }

        eCaptionType CaptionInTree {
            get;
            set;
        }

        /// <summary>
        /// DataSource has no setter; data sources are changed through AddDataSource,
        /// RemoveDataSource and SetDataSourcesOrder instead.
        /// </summary>
        TalraRelDataSource DataSource {
            get;
        }

        TalraRelLanguageCollection Languages {
            get;
            set;
        }

        /// <summary>
        /// A plain id; TalraRelLanguageCollection.GetById is the lookup that turns it into a
        /// language.
        /// </summary>
        int DefaultLanguageId {
            get;
            set;
        }

        string Description {
            get;
            set;
        }

        /// <summary>
        /// The don't-know and not-asked options each have a pair: one flag to show the option and
        /// one to select it by default.
        /// </summary>
        bool IsShowDK {
            get;
            set;
        }

        bool SelectDKByDefault {
            get;
            set;
        }

        bool IsShowNA {
            get;
            set;
        }

        bool SelectNAByDefault {
            get;
            set;
        }

        bool IsInverted {
            get;
            set;
        }

        /// <summary>
        /// LastUsed has no setter here and is a double, not a DateTime; SetLastUsedToNow is the
        /// member named for updating it.
        /// </summary>
        double LastUsed {
            get;
        }

        /// <summary>
        /// Adds a source from a file path with its type and reports success as a bool;
        /// RemoveDataSource takes the source's Id.
        /// </summary>
        bool AddDataSource(string FilePath, eDataSourceType DataSourceType);

        bool RemoveDataSource(int DataSourceId);

        /// <summary>
        /// The whole order is passed as a single string; its format is not fixed by this interface.
        /// </summary>
        bool SetDataSourcesOrder(string Order);

        bool Reload();

        bool IsHierarchyFile();

        void SetLastUsedToNow();

        /// <summary>
        /// Reads the survey's state (load times, counts, inversion) from the analysis engine.
        /// </summary>
        TalraRelState GetSurveyState();

        /// <summary>
        /// An overload that takes a LorreLio user, next to the ToJSON members inherited from
        /// IJSONTransformableVerbosable.
        /// </summary>
        string ToJSON(LorreLio.User user);
    }

    public interface TalraRelLanguage : IXMLTransformable, IJSONTransformable
    {
        int Id {
            get;
            set;
        }

        string Name {
            get;
            set;
        }

        string Abbreviation {
            get;
            set;
        }

        bool Visible {
            get;
            set;
        }
    }

    public interface TalraRelLanguageCollection : MelveZo.IBasicList<TalraRelLanguage>, IXMLTransformable, IJSONTransformable, MelveZo.IExceptionnable
    {
        /// <summary>
        /// Looks a language up by its Id.
        /// </summary>
        TalraRelLanguage GetById(int languageId);
    }
}
