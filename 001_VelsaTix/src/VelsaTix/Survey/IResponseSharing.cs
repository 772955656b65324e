using System;
using VelsaTix.Core;

namespace VelsaTix.Survey
{
	/// <summary>
	/// Provide a mechanism to share response.
	/// </summary>
	public interface IResponseSharing : ICloneable<IResponseSharing>
	{
        /// <summary>
        /// Identifies the question; copies sharing responses carry the same shortcut.
        /// </summary>
        string QuestionShortcut { get;set;}
	}

}
