using MelveZo;
using WeldeTra;
using TelneNo;

namespace EvroZo
{
    /// <summary>
    /// Rewrites scripts and keys from SourceSurvey to TargetSurvey, so both must be set before a
    /// translation.
    /// </summary>
    public interface ISyvonixScriptAdapator : IExceptionnable
    {
        TalraRel SourceSurvey
        {
            get;
            set;
        }

        TalraRel TargetSurvey
        {
            get;
            set;
        }

        /// <summary>
        /// Uglifies the script (so remove the comments and compress the script)
        /// </summary>
        /// <value>Ugly script</value>
        string Uglify(string Script);

        /// <summary>
        /// Beautify (so place spaces between operators to make it pretty)
        /// </summary>
        /// <value>Pretty script</value>
        string Beautify(string Script);

        /// <summary>
        /// Translate a script from source baseline to target baseline
        /// </summary>
        /// <value>Script from source baseline</value>
        string ToTargetSurvey(string Script);

        /// <summary>
        /// Translate a key from source to target baseline.
        /// </summary>
        string ToTargetKey(string Key);
    }
}
