/*
 * Defines the survey type used by the adaptor, the inverter and the equivalence map, along with
 * caption and storage enums. A TalraRel is a database object that holds server and survey ids,
 * display options and languages. It manages its data sources through AddDataSource,
 * RemoveDataSource and SetDataSourcesOrder, reloads its structure or its data, and reports its
 * state as a TalraRelState.
 */
using VelsaTix.TelneNo;
using System.Data.SqlClient;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public enum eCaptionType
    {
        ShortCaption = 0,
        Shortcut = 1,
        LongCaption = 2
    }

    public enum eDataStorageType
    {
	    /// <summary>
	    /// Values are explicit, so 1 to 3 name no member.
	    /// </summary>
	    QES = 0,
	    SQLLegacy = 4,
	    NewSQLFormat = 5,
    }

    public interface TalraRel : IDbObject, IJSONTransformable
    {
        int CCASurveyId { get; set; } 
        eDataStorageType DataStorageType { get; set; }
        int CCAServerId { get; set; } 
        int ServerId { get; set; }
        eCaptionType CaptionInProfile { get; set; }
        eCaptionType CaptionInTree { get; set; }
        
        TalraRelDataSource DataSource { get; }        

        TalraRelLanguageCollection Languages { get; set; }

        int DefaultLanguageId { get; set; }
        string Description { get; set; }        
        bool IsShowDK { get; set; }        
        bool SelectDKByDefault { get; set; }        
        bool IsShowNA { get; set; }        
        bool SelectNAByDefault { get; set; }        
        bool UseInvertData { get; set; }                        
        /// <summary>
        /// LastUsed has no setter; SetLastUsedToNow is the only member of this interface that
        /// changes it.
        /// </summary>
        double LastUsed { get; }
	    bool ShowCompletedOnly { get; set; }

        bool AddDataSource (string filePath, eDataSourceType dataSourceType);
        bool RemoveDataSource (int dataSourceId);
        bool SetDataSourcesOrder (string order);

        bool Reload();        
        bool ReloadData ();
        void SetLastUsedToNow();

        TalraRelState GetSurveyState();
    }
}
