/*
 * Holds a fixed set of camelCase string keys grouped by blank lines. Because they are const
 * fields, each value is copied into any code that reads it, so changing one means rebuilding that
 * code too.
 */
using System;

namespace Analysis.XTab
{
	/// <summary>
	/// Lists the JSON serializer option values.
	/// </summary>
	public sealed class eJSONMergeOptions {
		/// <summary>
		/// These four keys share their plural names with the row, column and edge members plus
		/// calculations.
		/// </summary>
		public const String Rows = "rows";
		public const String Columns = "columns";
		public const String Edges = "edges";
		public const String Calculations = "calculations";

		public const String Results = "results";
		public const String Total = "total";
		public const String ShowCaption = "showCaption";
		public const String Suppression = "suppression";
		public const String Sort = "sort";
		public const String BreakTable = "breakTable";
		public const String BreakChart = "breakChart";
		public const String CopyTotal = "copyTotal";

		public const String TotalQuestion = "totalQuestion";
		public const String OnTheirOwnRows = "onTheirOwnRow";
		public const String Align = "align";
		public const String TopLeftCell = "topLeftCell";
		public const String SinglePage = "singlePage";
		public const String TransposeTable = "transposeTable";
		public const String TransposeChart = "transposeChart";
		public const String Superpose = "superpose";
		public const String AdvancedSort = "advancedSort";

		/// <summary>
		/// Calculation is a separate key from the plural Calculations above, and the two strings
		/// never match.
		/// </summary>
		public const String Calculation = "calculation";

		public const String Shortcut = "shortcut";
		public const String ResponseIndex = "responseIndex";
		public const String Ascending = "ascending";

		public const String CalculationDef = "calculationDef";
	}
}
