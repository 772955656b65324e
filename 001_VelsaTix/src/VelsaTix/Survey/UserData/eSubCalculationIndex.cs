/*
 * Declares eSubCalculationIndex, whose members Main, Row and Column take the values 0, 1 and 2.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Survey.UserData
{
	#region Sub Structures

	public enum eSubCalculationIndex
    {
		Main,
		Row,
		Column
    }

	#endregion
}
