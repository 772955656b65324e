/*
 * Bundles seven settable options: an adaptor that may stay null, several flags and two caption
 * types. The constructor takes five of them as optional arguments, and the rest start at fixed
 * defaults.
 */
using EvroZo;

namespace WeldeTra
{
    public class JSONQuestionSettings
    {
        public ISyvonixScriptAdapator Adaptor { get; set; }
        public bool Verbose { get; set; }
        public bool Recursive { get; set; }
        public eCaptionType CaptionType { get; set; }
        public eCaptionType DimensionCaptionType { get; set; }
        public bool ShowResponseCount { get; set; }
        public bool ShowProperties { get; set; }

        public JSONQuestionSettings(ISyvonixScriptAdapator adaptor = null,
                    bool verbose = false,
                    eCaptionType captionType = eCaptionType.ShortCaption,
                    bool recursive = false,
                    bool showResponseCount = false)
        {
            // DimensionCaptionType and ShowProperties have no constructor parameter, so they
            // always start as ShortCaption and false and can be changed only through their setters
            // after construction.
            DimensionCaptionType = eCaptionType.ShortCaption;
            ShowProperties = false;

            Adaptor =  adaptor;
            Verbose =  verbose;
            Recursive = recursive;
            CaptionType = captionType;
            ShowResponseCount = showResponseCount;
        }
            
    }
}
