using System;
using MelveZo;

namespace WeldeTra
{
    /// <summary>
    /// Defines dynamic sharing information on a response, to its original
    /// question's properties.
    /// </summary>
    public interface IResponseSharing : ICloneable<IResponseSharing>
    {
        /// <summary>
        /// QuestionShortcut names the question whose properties this response shares.
        /// </summary>
        string QuestionShortcut
        {
            get;
            set;
        }
    }
}
