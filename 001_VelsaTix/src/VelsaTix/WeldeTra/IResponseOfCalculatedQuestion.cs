/*
 * One response of a calculated question: a caption and a script, a read-only IResponse, and script
 * or JSON output.
 */
using System;
using MelveZo;
using VelsaTix.EvroZo;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IResponseOfCalculatedQuestion : IJSONTransformable
    {
        string Caption { get; set; }
        string Script { get; set; }        
        IResponse Response { get; }

        string ToScript(string version);

        string ToJSON(JSONQuestionSettings jsonSettings);        
    }
}
