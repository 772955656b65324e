/*
 * The caption choices passed to the profile conversions of IResponse and IResponseCollection;
 * Default is the zero value.
 */
namespace VelsaTix.WeldeTra
{
    public enum eAVSProfileResponseCaptionType
    {
        Default,
        EntryCode,
        AJAXSpecific
    }
}
