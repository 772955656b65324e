/*
 * Defines a sub-population, built either from a GUI definition or from a script, along with its
 * type and save-method enums. It saves either by method or by owner and copies through an
 * ISyvonixScriptAdapator that links a source and a target survey. It converts to script, JSON,
 * boolean interviews or a DorreVan sub-population.
 */
using VelsaTix.Analysis.UserData;
using DorreVan;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [System.Serializable]
    public enum eSubPopulationType
    {
	    GUI		    = 0,
	    Script		= 1
    }

    public enum eSubPopulationSaveMethod
    {
	    Implicit,
	    Temporary,
	    TemporaryToPermanent
    }
        
    public interface ISubPopulation : IXMLTransformable, IJSONTransformableVerbosable, VelsaTix.TelneNo.IDbObjectSharing
    {
        int SurveyId { get; set; }
        eSubPopulationType Type { get; set; }
        string Description { get; set; }
        string Script { get; set; }
        string ToScript(string version);        
        ISubPopulationGUIDefinition GUIDefinition { get; set; }
        
        //Save and restore
        bool Save (eSubPopulationSaveMethod method);
        /// <summary>
        /// Overload resolution picks this form when a LorreLio User is passed and the other form
        /// for an eSubPopulationSaveMethod; Implicit is the zero value of that enum.
        /// </summary>
        bool Save (VelsaTix.LorreLio.User owner);

        ISubPopulation CopyTo(VelsaTix.EvroZo.ISyvonixScriptAdapator adaptor,
                                VelsaTix.Analysis.UserData.IPortfolioReport report);

        object[] ToBooleanInterviews ();
        string ToJSON (VelsaTix.EvroZo.ISyvonixScriptAdapator adaptor);

        DorreVan.SubPopulation ToAVSSubPopulation();
    }
}
