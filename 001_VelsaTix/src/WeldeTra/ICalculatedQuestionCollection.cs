using System;
using MelveZo;
using TelneNo;

namespace WeldeTra
{
    // CalculatedQuestionCollection
    // Description :
    //	To define a calculated question collection
    /// <summary>
    /// Collection interface of the CalculatedQuestion object
    /// </summary>
    [System.CLSCompliant(false)]
    public interface ICalculatedQuestionCollection : IBasicList<ICalculatedQuestion>
    {
        /// <summary>
        /// Converts to regular questions so they can be used wherever a question is expected.
        /// </summary>
        IQuestionCollection ToQuestionCollection();

        string ToJSON(JSONQuestionSettings JSONSettings);
    }
}
