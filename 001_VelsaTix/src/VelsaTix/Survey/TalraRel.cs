/*
 * Declares TalraRel, the type that IEvroZoContext and TalraRelInverter expose as Survey. It holds
 * server and survey ids, a data storage type, caption choices for profile and tree, a default
 * language and a description, and display and default-selection flags for DK and NA. It also
 * manages data sources through add, remove and reorder calls, has bool-returning Reload and
 * ReloadData, and keeps a last-used value.
 */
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

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

namespace VelsaTix.Survey
{
    /// <summary>
    /// Values are 0, 4 and 5 with gaps, so a loop over 0 to 2 finds only QES, and casting another
    /// int yields an unnamed value.
    /// </summary>
    public enum eDataStorageType
    {
        QES = 0,
        SQLLegacy = 4,
        NewSQLFormat = 5
    }

    public interface TalraRel : IDbObject, IExceptionnable, IMd5, IJSONTransformable
    {
        int CCASurveyId { get; set; }
        eDataStorageType DataStorageType { get; set; }
        int CCAServerId { get; set; }
        int ServerId { get; set; }
        eCaptionType CaptionInProfile { get; set; }
        eCaptionType CaptionInTree { get; set; }
        TalraRelDataSource DataSource { get; }
        int DefaultLanguageId { get; set; }
        string Description { get; set; }
        bool IsShowDK { get; set; }
        bool SelectDKByDefault { get; set; }
        bool IsShowNA { get; set; }
        bool SelectNAByDefault { get; set; }
        bool UseInvertData { get; set; }
        bool AddDataSource(string filePath, eDataSourceType dataSourceType);
        bool RemoveDataSource(int dataSourceId);
        bool SetDataSourcesOrder(string order);
        bool Reload();
        bool ReloadData();

        /// <summary>
        /// LastUsed is a double rather than a DateTime, so it is compared numerically.
        /// </summary>
        double LastUsed { get; }
        void SetLastUsedToNow();

        bool ShowCompletedOnly { get; set; }
    }
}
