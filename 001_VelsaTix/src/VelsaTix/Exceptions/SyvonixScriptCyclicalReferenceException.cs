/*
 * Script compiler exception with a fixed cyclical-reference message, which gets the base class's
 * prefix line.
 */
namespace VelsaTix.Exceptions
{
    public class SyvonixScriptCyclicalReferenceException : SyvonixScriptCompilerException
    {
        public SyvonixScriptCyclicalReferenceException()
            : base("Cyclical reference found in the script")
        {
        }
    }
}
