/*
 * Declares a list of loop levels tied to a survey id and a language id, with XML and JSON export
 * and a bool-returning Save.
 */
using MelveZo;

namespace WeldeTra
{
  /// <summary>
  /// Collection of LoopLevel
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
	public interface ILoopLevelCollection : IBasicList<ILoopLevel>, IExceptionnable, IJSONTransformable
    {
        int SurveyId
        {
            get;
            set;
        }

        int LanguageId
        {
            get;
            set;
        }

		string ToXml();

        bool Save();
	}
}
