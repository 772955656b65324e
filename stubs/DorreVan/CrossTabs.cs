// Stand-in for the analysis engine, an outside COM server (DorreVan): runs a cross-tab definition
// over the interviews of a survey data file. Questions in rows against questions in columns, one
// table for each response of the edges; each calculation is a row under each row response;
// responses marked invisible are left out. Weightings, sub-populations and the statistical tests
// are not applied.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;

namespace DorreVan
{
	/// <summary>One row or column of a table: a caption and the interviews it takes.</summary>
	internal class TableLine
	{
		public string Caption;
		public string ClassName;
		public SurveyQuestion Question;
		public Func<Dictionary<string, string>, bool> Takes;

		/// <summary>The interviews that percentages of this line count from.</summary>
		public Func<Dictionary<string, string>, bool> Base = i => true;
	}

	internal static class CrossTabEngine
	{
		/// <summary>
		/// Computes the tables of a definition, one for each line of the edges (one when there are
		/// none); null with an error when a question is unknown.
		/// </summary>
		public static List<CrossTab> Run(SurveyData data, CrossTabDef def, out string error)
		{
			error = null;
			MergeOptions options = def.MergeOptions ?? new MergeOptions();
			List<TableLine> rows = Lines(data, def.Rows, options, "x", ref error);
			List<TableLine> cols = Lines(data, def.Columns, options, "y", ref error);
			List<TableLine> edges = def.Edges == null || def.Edges.Questions.Count == 0 ? null : Lines(data, def.Edges, options, "z", ref error);
			if (error != null) return null;
			if (edges == null) return new List<CrossTab> { Table(data.Interviews, def, options, rows, cols, def.strTitle ?? string.Empty) };
			return edges.Select(edge => Table(data.Interviews.Where(edge.Takes).ToList(), def, options, rows, cols, (def.strTitle ?? string.Empty) + " - " + edge.Caption)).ToList();
		}

		private static CrossTab Table(List<Dictionary<string, string>> interviews, CrossTabDef def, MergeOptions options, List<TableLine> rows, List<TableLine> cols, string title)
		{
			List<Calculation> calcs = def.Calculations != null && def.Calculations.Count > 0
				? def.Calculations.List.Where(c => c.isHidden == 0).ToList()
				: new List<Calculation> { new Calculation { strCaption = "Count" } };
			bool flat = def.Columns == null || def.Columns.Questions.Count == 0;
			var tab = new CrossTab
			{
				strTitle = title,
				strLeftHeader = options.strLeftHeader ?? string.Empty,
				strCenterHeader = options.strCenterHeader ?? string.Empty,
				strRightHeader = options.strRightHeader ?? string.Empty,
				strLeftFooter = options.strLeftFooter ?? string.Empty,
				strCenterFooter = options.strCenterFooter ?? string.Empty,
				strRightFooter = options.strRightFooter ?? string.Empty,
				RowQuestions = Captions(def.Rows),
				ColumnQuestions = Captions(def.Columns)
			};
			var header = new List<CrossTabCell> { Caption(options.strTopLeftCell ?? string.Empty, "title") };
			header.AddRange(cols.Select(c => Caption(flat && calcs.Count == 1 ? calcs[0].strCaption : c.Caption, c.ClassName)));
			tab.Cells.Add(header);
			foreach (TableLine row in rows)
			{
				foreach (Calculation calc in calcs)
				{
					string caption = calcs.Count > 1 ? row.Caption + " - " + calc.strCaption : row.Caption;
					var line = new List<CrossTabCell> { Caption(caption, row.ClassName) };
					line.AddRange(cols.Select(col => Value(interviews, row, col, calc, options)));
					tab.Cells.Add(line);
				}
			}
			tab.Rows = tab.Cells.Count;
			tab.Cols = header.Count;
			return tab;
		}

		private static string Captions(Profile profile)
		{
			return profile == null ? string.Empty : string.Join(", ", profile.Questions.List.Select(q => q.strCaption).ToArray());
		}

		private static List<TableLine> Lines(SurveyData data, Profile profile, MergeOptions options, string axis, ref string error)
		{
			var lines = new List<TableLine>();
			if (profile != null)
			{
				foreach (ProfileQuestion pq in profile.Questions)
				{
					int first = lines.Count;
					SurveyQuestion q = data.Question(pq.nQuestion);
					if (q == null)
					{
						error = "Unknown question " + pq.nQuestion;
						return lines;
					}
					SurveyQuestion question = q;
					var total = new TableLine
					{
						Caption = options.strTotalCaptionQuestion ?? "Total",
						ClassName = "totq",
						Question = q,
						Takes = i => SurveyData.Answer(i, question) != null
					};
					if (options.isTotalQuestion != 0 && options.isTotalQuestionBefore != 0) lines.Add(total);
					if (!q.IsClosed)
						lines.Add(new TableLine { Caption = Text(pq.strCaption, q.Caption), ClassName = "rsp" + axis, Question = q, Takes = total.Takes });
					else if (pq.Items.Count == 0)
						for (int id = 1; id <= q.Responses.Count; id++)
							lines.Add(ResponseLine(q, new[] { id }, q.Responses[id - 1][1], axis));
					else
						foreach (ProfileItem item in pq.Items.List.Where(item => item.isVisible != 0))
							lines.Add(ResponseLine(q, ResponseIds(item), Text(item.strCaption, q.Responses.Count >= item.lResponseId && item.lResponseId > 0 ? q.Responses[item.lResponseId - 1][1] : string.Empty), axis));
					if (options.isTotalQuestion != 0 && options.isTotalQuestionBefore == 0) lines.Add(total);
					// The base is the question's answers, and its unanswered interviews too when a line shows them.
					List<TableLine> own = lines.Skip(first).ToList();
					foreach (TableLine line in own)
						line.Base = i => own.Any(l => l.Takes(i)) || total.Takes(i);
				}
			}
			string totalCaption = axis == "x" ? options.strTotalCaptionRow : axis == "y" ? options.strTotalCaptionColumn : options.strTotalCaptionEdge;
			int withTotal = axis == "x" ? options.isTotalRow : axis == "y" ? options.isTotalColumn : options.isTotalEdge;
			int totalBefore = axis == "x" ? options.isTotalRowBefore : axis == "y" ? options.isTotalColumnBefore : options.isTotalEdgeBefore;
			var all = new TableLine { Caption = totalCaption ?? "Total", ClassName = "tot" + axis, Takes = i => true };
			if (lines.Count == 0) lines.Add(all);
			else if (withTotal != 0) lines.Insert(totalBefore != 0 ? 0 : lines.Count, all);
			return lines;
		}

		/// <summary>Response ids of a profile item: its own, or those of the items it groups.</summary>
		private static List<int> ResponseIds(ProfileItem item)
		{
			var ids = new List<int>();
			if (item.lResponseId > 0 || item.lResponseId == SurveyQuestion.NotAsked) ids.Add(item.lResponseId);
			foreach (ProfileItem sub in item.Items) ids.AddRange(ResponseIds(sub));
			return ids;
		}

		private static TableLine ResponseLine(SurveyQuestion q, IList<int> ids, string caption, string axis)
		{
			return new TableLine
			{
				Caption = caption,
				ClassName = "rsp" + axis,
				Question = q,
				Takes = i =>
				{
					string answer = SurveyData.Answer(i, q);
					return answer == null ? ids.Contains(SurveyQuestion.NotAsked) : q.ResponseIds(answer).Any(ids.Contains);
				}
			};
		}

		private static string Text(string given, string fallback)
		{
			return string.IsNullOrEmpty(given) ? fallback : given;
		}

		private static CrossTabCell Caption(string caption, string className)
		{
			return new CrossTabCell { Caption = true, strCaption = caption, ClassName = className };
		}

		private static int CalcCode(Calculation calc)
		{
			return calc.Subs.Count > 0 ? calc.Subs[1].nCalcCode : 0;
		}

		/// <summary>The cell of one row, one column and one calculation.</summary>
		private static CrossTabCell Value(List<Dictionary<string, string>> interviews, TableLine row, TableLine col, Calculation calc, MergeOptions options)
		{
			var taken = interviews.Where(i => row.Takes(i) && col.Takes(i)).ToList();
			SurveyQuestion numeric = new[] { row.Question, col.Question }.FirstOrDefault(q => q != null && q.Type == 1);
			var values = new List<double>();
			double number;
			if (numeric != null)
				foreach (var interview in taken)
					if (double.TryParse(SurveyData.Answer(interview, numeric), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
						values.Add(number);
			double count = taken.Count;
			double? value;
			int kind = 1;
			switch (CalcCode(calc))
			{
				case 0: case 100: case 202: case 302: // counts, number of responses
					value = count;
					kind = 0;
					break;
				case 204: case 304: // sum: the values of a numeric question, else the interviews
					value = numeric == null ? count : values.Sum();
					kind = numeric == null ? 0 : 2;
					break;
				case 1: case 102: // percentage down: of the column's interviews in the row question's base
					value = Percent(count, interviews.Count(i => col.Takes(i) && row.Base(i)));
					break;
				case 101: // percentage across: of the row's interviews in the column question's base
					value = Percent(count, interviews.Count(i => row.Takes(i) && col.Base(i)));
					break;
				case 103: // percentage of the whole table
					value = Percent(count, interviews.Count(i => row.Base(i) && col.Base(i)));
					break;
				default:
					value = Statistic(CalcCode(calc) % 100 + 200, values);
					kind = 2;
					break;
			}
			return new CrossTabCell { dValue = value ?? 0, strCaption = value.HasValue ? Format(value.Value, kind, calc, options) : string.Empty, ClassName = "nbr" };
		}

		private static double Percent(double count, int total)
		{
			return total == 0 ? 0 : count * 100 / total;
		}

		private static double? Statistic(int code, List<double> values)
		{
			if (values.Count == 0) return null;
			double mean = values.Average();
			switch (code)
			{
				case 200: return mean;
				case 201: return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / values.Count);
				case 205: return values.Min();
				case 206: return values.Max();
				case 210: return values.Sum(v => (v - mean) * (v - mean)) / values.Count;
				default: return null;
			}
		}

		/// <summary>Text of a value: the calculation's own format, else the merge options' format of its kind.</summary>
		private static string Format(double value, int kind, Calculation calc, MergeOptions options)
		{
			int digits = kind == 0 ? 0 : kind == 1 ? 1 : 2;
			bool percent = false;
			if (calc.Formatting.isUseDefault == 0)
			{
				digits = calc.Formatting.nDigits;
				percent = calc.Formatting.isPercentage != 0;
			}
			else if (options.NumberFormats[kind, 1] != null)
			{
				digits = (short)options.NumberFormats[kind, 1];
				percent = options.NumberFormats[kind, 2] is int && (int)options.NumberFormats[kind, 2] != 0;
			}
			string text = value.ToString("F" + Math.Max(0, digits), CultureInfo.InvariantCulture);
			if (!string.IsNullOrEmpty(options.strDecimalSeparator)) text = text.Replace(".", options.strDecimalSeparator);
			return percent ? text + "%" : text;
		}

		/// <summary>The table as the XML that the code's result parsers read.</summary>
		public static string ToXml(CrossTab tab, MergeOptions options)
		{
			var xml = new StringBuilder("<TABLE>");
			xml.AppendFormat("<TITLE ALIGN=\"{0}\" VISIBLE=\"{1}\">{2}</TITLE>", options.nTitleAlignment, options.isShowTitle != 0 ? "-1" : "0", Escape(tab.strTitle));
			xml.AppendFormat("<HEADER><LEFT>{0}</LEFT><CENTER>{1}</CENTER><RIGHT>{2}</RIGHT></HEADER>", Escape(tab.strLeftHeader), Escape(tab.strCenterHeader), Escape(tab.strRightHeader));
			xml.AppendFormat("<FOOTER><LEFT>{0}</LEFT><CENTER>{1}</CENTER><RIGHT>{2}</RIGHT></FOOTER>", Escape(tab.strLeftFooter), Escape(tab.strCenterFooter), Escape(tab.strRightFooter));
			xml.AppendFormat("<ROWQUESTION>{0}</ROWQUESTION><COLUMNQUESTION>{1}</COLUMNQUESTION>", Escape(tab.RowQuestions), Escape(tab.ColumnQuestions));
			xml.Append("<ROW>");
			for (int c = 0; c < tab.Cols; c++)
				xml.AppendFormat("<CELL ID=\"{0}\" WIDTH=\"{1}\"/>", c, Size(c == 0 ? options.nTitleCellWidth : options.nCellWidth, 80));
			xml.Append("</ROW>");
			for (int r = 0; r < tab.Rows; r++)
			{
				xml.AppendFormat("<ROW HEIGHT=\"{0}\">", Size(options.nCellHeight, 20));
				for (int c = 0; c < tab.Cols; c++)
				{
					CrossTabCell cell = tab.Cells[r][c];
					xml.AppendFormat("<CELL ROWID=\"{0}\" COLID=\"{1}\" CAPTION=\"{2}\" CLASSNAME=\"{3}\"/>", r, c, Escape(cell.strCaption), cell.ClassName);
				}
				xml.Append("</ROW>");
			}
			return xml.Append("</TABLE>").ToString();
		}

		/// <summary>A size of the merge options, or the plain one when they leave it at 0.</summary>
		private static int Size(int size, int plain)
		{
			return size > 0 ? size : plain;
		}

		private static string Escape(string text)
		{
			return SecurityElement.Escape(text ?? string.Empty);
		}
	}
}
