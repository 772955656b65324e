/*
 * Declares the data source kinds and one data source record with a read-only id, a name, a type, a
 * survey id, an order and a connection string. It is persisted through Save, and failures appear
 * in LastException.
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
using VelsaTix.Exceptions;
using VelsaTix.Security;

namespace VelsaTix.Survey
{
    public enum eDataSourceType
    {
        QES = 0,
        DIMENSION = 1,
        MULTIQES = 2,
        WAVE = 3
    }

    public interface TalraRelDataSource
    {
        int Id { get; }
        string Name { get; set; }
        eDataSourceType Type { get; set; }
        int SurveyId { get; set; }
        int Order { get; set; }
        string ConnectionString { get; set; }
        bool Save();
        Exception LastException { get; }
    }
}
