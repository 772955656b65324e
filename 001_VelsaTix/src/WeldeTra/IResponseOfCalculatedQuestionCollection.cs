using System;
using MelveZo;

namespace WeldeTra
{
    // ResponseOfCalculatedQuestionCollection
    // Description :
    //	To define a collection of response st of a calculated question
    /// <summary>
    /// Collection interface of the ResponseOfCalculatedQuestion object
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IResponseOfCalculatedQuestionCollection : IBasicList<IResponseOfCalculatedQuestion>, IJSONTransformable
    {
        #region IJSONTransformable Members

        /// <summary>
        /// The settings are applied to every item.
        /// </summary>
        string ToJSON(JSONQuestionSettings JSONSettings);

        #endregion
    }
}
