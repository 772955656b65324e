/*
 * Declares a list of waves whose selection is read from and written to a string of ids, with an
 * index string for a control, a membership test by id, and JSON output.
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
using VelsaTix.Exceptions;
using VelsaTix.Security;


namespace VelsaTix.Survey
{
    public interface IWaveCollection : IBasicList<IWave>, ICollectionBase, IXmlTransformable, IExceptionnable, IJSONTransformable
    {
        void FromIds(string selectedWaves);
        string ToIds();
        string ToIndexesForCtrl();
        bool Contains(int id);
        string ToJSON(JSONWavesSettings jsonWavesSettings);
    }
} 
