/*
 * Names the subpopulation table and its fixed columns; the last three constants are patterns for
 * numbered column names.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SUBPOPULATION
	{
		public const string TABLE_NAME = "AV_Survey_SubPopulations";
		public const string ID = "SubPopulationId";
		public const string NAME = "Caption";
		public const string TYPE = "SubPopulationType";
		public const string SCRIPT = "Script";
		public const string LOGIC12 = "Logic12";
		public const string LOGIC14 = "Logic14";
		public const string LOGIC34 = "Logic34";
		/// <summary>
		/// These are composite format strings: string.Format(QUESTIONID, 2) yields QuestionId2, so
		/// a numbered column is chosen by its index.
		/// </summary>
		public const string QUESTIONID = "QuestionId{0}";
		public const string CONDITION_TYPE = "TypeSel{0}";
		public const string VALUES = "arrSel{0}";
	}
}
