using System;
using MelveZo;

namespace WeldeTra
{
    // ResponseOfCalculatedQuestion
    // Description :
    //	To define a response of calculated question structure
    /// <summary>
    /// Interface of the ResponseOfCalculatedQuestion object
    /// </summary>
    [System.CLSCompliant(false)]
    public interface IResponseOfCalculatedQuestion : IJSONTransformable
    {
        /// <summary>
        /// Each response of a calculated question is defined by its own script.
        /// </summary>
        string Caption
        {
            get;
            set;
        }

        string Script
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only here. It is the response that corresponds to this script.
        /// </summary>
        IResponse Response
        { get; }

        /// <summary>
        /// The Version argument selects the script syntax that is produced.
        /// </summary>
        string ToScript(string Version);

        string ToJSON(JSONQuestionSettings JSONSettings);
    }
}
