/*
 * A list of calculated questions that can be converted as a whole to an IQuestionCollection or to
 * JSON.
 */
using System;
using MelveZo;

namespace VelsaTix.WeldeTra
{
    [System.CLSCompliant(false)]
    public interface ICalculatedQuestionCollection : IBasicList<ICalculatedQuestion>
    {
        IQuestionCollection ToQuestionCollection();
        string ToJSON(JSONQuestionSettings jsonSettings);
    }
}
