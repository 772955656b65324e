/*
 * Extends the input and output context with a User, a survey held as a TalraRel, and an ITask.
 */
using MelveZo;

using DranoRo;
using EvroZo;

using WeldeTra;
using SyneTro;
using LorreLio;

namespace EvroZo
{
    public interface ISyvonixVistaContext : IContext
    {
        User User { get;set;}
        TalraRel Survey { get;set;}
        ITask Task{get;set;}
    }
}
