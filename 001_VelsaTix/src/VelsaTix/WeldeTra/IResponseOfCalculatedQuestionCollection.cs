/*
 * The response list of an ICalculatedQuestion, transformable to JSON with settings.
 */
using System;
using VelsaTix.EvroZo;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface IResponseOfCalculatedQuestionCollection : IBasicList<IResponseOfCalculatedQuestion>, IJSONTransformable
    {
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
