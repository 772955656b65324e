/*
 * Declares per-item analysis properties as four integer ids: level, sub-population, universe and
 * weighting. Alongside them are conversions to and from a key string, to XML, and to an LSWU run
 * object. Through ICloneable of its own type it also declares a copy method.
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

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;
using VelsaTix.Survey.UserData;
using DorreVan;
using ISubPopulation = VelsaTix.Survey.UserData.ISubPopulation;

namespace VelsaTix.Survey
{
    public interface IItemProperties : VelsaTix.Core.ICloneable<IItemProperties>
    {
        int LevelId { get; set; }
        int SubPopulationId { get; set; }
        int UniverseId { get; set; }
        int WeightingId { get; set; }

        void AddSubPopulation(int id);
        /// <summary>
        /// ISubPopulation here resolves through the using alias above to the type in
        /// VelsaTix.Survey.UserData.
        /// </summary>
        ISubPopulation GetSubPopulation();
        bool IsDefault();
        LSWU ToLSWURun();
        void FromKey(string value);
        string ToKey();
        string ToXml();
        /// <summary>
        /// Because the context is passed by ref, the implementation can replace the caller's
        /// IXTabDefinitionContext reference, not only change the object it points to.
        /// </summary>
        string ToXml(ref IXTabDefinitionContext context);
    }
}
