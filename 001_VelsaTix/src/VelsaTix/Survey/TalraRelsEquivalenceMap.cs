/*
 * Declares a map that links ids in a Source IContext to objects in a Target IContext for three
 * kinds: sub-populations, calculated questions and weightings. Each kind has an Add overload, a
 * Has test and a Get lookup, all keyed by the source id.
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

using VelsaTix.Analysis;
using VelsaTix.Analysis.XTab;

using VelsaTix.Survey.Scripting;

using VelsaTix.Process;

using System.Windows.Forms;

using VelsaTix.Survey.UserData;

namespace VelsaTix.Survey
{
    public interface TalraRelsEquivalenceMap
    {
        Core.IContext Source { get; }
        Core.IContext Target { get; }

        /// <summary>
        /// The three Add overloads differ only by the type of the second argument, so passing a
        /// bare null is ambiguous and needs a cast to pick one.
        /// </summary>
        void Add(int sourceSubPopulationId, ISubPopulation targetSubPopulation);

        void Add(int sourceCalculatedQuestionId, ICalculatedQuestion targetCalcualtedQuestion);

        void Add(int sourceWeightingId, IWeighting targetWeighting);

        bool HasTargetSubPopulation(int sourceSubPopulationId);

        bool HasTargetCalculatedQuestion(int sourceCalcualatedQuestionId);

        bool HasTargetWeighting(int sourceWeightingId);

        ISubPopulation GetTargetSubPopulation(int sourceSubPopulationId);

        ICalculatedQuestion GetTargetCalculatedQuestion(int sourceCalculatedQuestionId);

        IWeighting GetTargetWeighting(int sourceWeightingId);
    }
}
