/*
 * Holds conditions indexed by int, combined through three eSubPopulationLogic fields, and rendered
 * as script. The zero value of eSubPopulationLogic is OR.
 */
using System;
using System.Data.SqlClient;
using MelveZo;
using VelsaTix.WeldeTra;

namespace VelsaTix.WeldeTra
{
    [Serializable]
    public enum eSubPopulationLogic
    {
	    OR			=0,
	    AND			=1
    }

    public interface ISubPopulationGUIDefinition : IXMLTransformable
    {
        ISubPopulationGUICondition this[int index] {get; set;}

        eSubPopulationLogic Logic12 { get; set; }
        eSubPopulationLogic Logic14 { get; set; }
        eSubPopulationLogic Logic34 { get; set; }

        string ToScript ();
        string ToScript(string version);
    }
}
