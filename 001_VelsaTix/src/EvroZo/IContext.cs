/*
 * Holds untyped Input and Output slots; IInterpreter.Interpret both takes and returns this type.
 */
namespace EvroZo
{
	public interface IContext
	{
		object Input{get;set;}
		object Output{get;set;}
	}
}
