/*
 * Defines ordered version levels; Latest aliases the highest.
 */
#region Using Directives


#endregion

namespace LorreLio
{
	public enum eRightVersion
	{
		V5 = 0,
		V6022 = 100,
		V6036 = 101,
        V6038 = 102,
		/// <summary>
		/// Holds 102 like V6038, so the two compare equal.
		/// </summary>
		Latest = V6038
	}
}
