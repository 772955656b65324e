namespace EvroZo
{
	/// <summary>
	/// A keyword of the script language: its interpretation replaces it in the context.
	/// </summary>
	public interface IKeyword
	{
		IContext Interpret(IContext Context);
	}
}
