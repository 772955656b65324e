/*
 * One GUI condition on a question, with string selections and script output.
 */
using System;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface ISubPopulationGUICondition : IXMLTransformable
    {
        int QuestionId { get; set; }
        int ConditionType { get; set; }

        string GetEntryCodesSelection ();
        string GetIndexesSelection ();
        /// <summary>
        /// The parameters come indexes first, then entry codes; both are strings, so swapped
        /// arguments still compile.
        /// </summary>
        void SetSelections (string indexes, string entryCodes);

        string ToScript ();
        string ToScript (string Version);
    }
}
