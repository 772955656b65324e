/*
 * Extends IEvroZoContextBase with a read-only IUser and TalraRel and a settable ITask, so one
 * context object carries all three.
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

using VelsaTix.User;
using VelsaTix.Process;

namespace VelsaTix.Survey.Scripting
{
    public interface IEvroZoContext : IEvroZoContextBase
    {
        IUser User { get; }
        TalraRel Survey { get; }
        ITask Task { get; set; }
    }
}
