/*
 * Declares a survey wave as a read-only id, order, name, three dates and interview count with one
 * settable selection flag, plus the eWaveLoadMode values for empty, survey or survey-settings
 * loading.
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
    public enum eWaveLoadMode
    {
        Empty = 0,
        FromSurvey = 1,
        FromSurveySettings = 2
    }

    public interface IWave : IJSONTransformable
    {
        int Id { get; }
        int Order { get; }
        string Name { get; }
        DateTime StartDate { get; }
        DateTime MiddleDate { get; }
        DateTime EndDate { get; }
        int InterviewCount { get; }
        bool IsSelected { get; set; }
    }
}
