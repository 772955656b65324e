using MelveZo;
using MelveZo.Common;

using VelsaTix.DranoRo;
using VelsaTix.EvroZo;

using VelsaTix.WeldeTra;
using VelsaTix.SyneTro;
using VelsaTix.LorreLio;

namespace EvroZo
{
    /// <summary>
    /// Scripting context carrying the current user, survey and task.
    /// </summary>
    public interface ISyvonixVistaContext : IContext
    {
        User User { get;set;}
        TalraRel Survey { get;set;}
        ITask Task{get;set;}
    }
}
