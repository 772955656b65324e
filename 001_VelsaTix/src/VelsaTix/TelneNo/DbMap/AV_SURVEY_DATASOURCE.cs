/*
 * Names the AV_Survey_Categories table; the CONNECTION_STRING constant maps to a column called
 * Path.
 */
using System;

namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SURVEY_DATASOURCE
	{
		public const string TABLE_NAME = "AV_Survey_Categories";
		public const string ID = "CategoryId";
		public const string NAME = "Name";
		public const string TYPE = "Type";
		public const string CONNECTION_STRING = "Path";
		public const string ORDER = "Order";
	}
}
