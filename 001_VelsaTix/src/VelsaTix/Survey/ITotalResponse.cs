/*
 * Holds the JSON key names for responses and declares a total response: an enable flag, a position
 * and the IResponse it refers to, with conversion to JSON and XML.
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
    public static class eJSONResponse
    {
        public const string EntryCode = "entryCode";
        public const string Index = "index";
        public const string Count = "count";
        public const string Responses = "responses";
        /// <summary>
        /// Names and values differ here, e.g. GroupANDLeave is isLeave, so search by value when
        /// tracing a JSON key.
        /// </summary>
        public const string GroupANDLeave = "isLeave";
        public const string IsDK = "isDK";
        public const string IsNA = "isNA";
        public const string Factor = "factor";
        public const string Script = "script";
        public const string GroupAll = "groupAll";
    }
    public interface ITotalResponse : IJSONTransformable, IXmlTransformable
    {
        bool Enable { get; set; }
        int Position { get; set; }
        IResponse Response { get; set; }
    }
}
