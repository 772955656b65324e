/*
 * Clonable sharing data that holds only a question shortcut string.
 */
using MelveZo;

namespace VelsaTix.WeldeTra
{
    public interface IResponseSharing : ICloneable<IResponseSharing>
    {
        string QuestionShortcut { get; set; }
    }
}
