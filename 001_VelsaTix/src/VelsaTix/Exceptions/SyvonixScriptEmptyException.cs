/*
 * Script compiler exception whose fixed text is "Empty script", with its codes left at zero.
 */
namespace VelsaTix.Exceptions
{
    public class SyvonixScriptEmptyException : SyvonixScriptCompilerException
    {
        public SyvonixScriptEmptyException()
            : base("Empty script")
        {
        }
    }
}
