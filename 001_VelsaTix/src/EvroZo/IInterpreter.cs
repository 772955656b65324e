/*
 * Turns one context into another through a single Interpret call.
 */
namespace EvroZo
{
	public interface IInterpreter
	{
        IContext Interpret(IContext Context);
	}    
}
