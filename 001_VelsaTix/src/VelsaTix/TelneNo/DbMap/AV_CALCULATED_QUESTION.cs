/*
 * Maps the AV_Survey_Variables table to string constants: TABLE_NAME holds the table name, and
 * each other constant holds one column name.
 */
using System;

namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_CALCULATED_QUESTION
	{
		public const string TABLE_NAME = "AV_Survey_Variables";
		public const string ID = "VariableId";
		public const string NAME = "Shortcut";
		public const string LONG_CAPTION = "LongCaption";
		public const string TYPE = "Type";
		public const string SCRIPT = "NumericScript";
		public const string RESPONSES = "Responses";
		public const string LEVEL_ID = "LevelID";
	}
}
