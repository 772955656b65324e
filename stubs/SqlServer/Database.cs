// Part of the SQL Server stand-in (see Program.cs): runs T-SQL on SQLite, rewritten where the two differ.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
	class Database
	{
		readonly SqliteConnection _db;

		/// <summary>
		/// The INFORMATION_SCHEMA.COLUMNS view built here has only seven columns, with catalog
		/// always 'master' and schema always 'dbo', while SQL Server's view has more, such as
		/// CHARACTER_MAXIMUM_LENGTH.
		/// </summary>
		public Database(string file)
		{
			foreach (Type f in new[] { typeof(LeftFunction), typeof(ConcatFunction), typeof(StrFunction), typeof(ChecksumFunction), typeof(DatePartFunction) })
				SqliteFunction.RegisterFunction(f);
			_db = new SqliteConnection("Data Source=" + file + ";Version=3");
			_db.Open();
			// INFORMATION_SCHEMA.COLUMNS, which the data layer reads column names and types from
			Execute("CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS SELECT 'master' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME," +
				" p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, CASE lower(p.type) WHEN 'integer' THEN 'int'" +
				" ELSE lower(CASE WHEN instr(p.type, '(') > 0 THEN trim(substr(p.type, 1, instr(p.type, '(') - 1)) ELSE p.type END) END AS DATA_TYPE," +
				" CASE WHEN p.\"notnull\" THEN 'NO' ELSE 'YES' END AS IS_NULLABLE FROM main.sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table'");
		}

		public bool IsEmpty
		{
			get { using (var command = new SqliteCommand("SELECT count(*) FROM main.sqlite_master", _db)) return Convert.ToInt64(command.ExecuteScalar()) == 0; }
		}

		void Execute(string sql)
		{
			using (var command = new SqliteCommand(sql, _db)) command.ExecuteNonQuery();
		}

		/// <summary>Runs a batch (or the statement of an RPC) and writes its results; stops at the first error.</summary>
		public void Run(string batch, List<KeyValuePair<string, object>> parameters, TdsWriter reply, bool rpc)
		{
			// All connections share this one SQLite connection and run one batch at a time,
			// without SQL Server's per-session transactions.
			lock (_db)
			{
				List<string> statements = Dialect.Split(batch);
				for (int s = 0; s < statements.Count; s++)
				{
					int more = s < statements.Count - 1 ? TdsWriter.DoneMore : 0;
					try
					{
						long rows = RunStatement(Dialect.Rewrite(statements[s]), parameters, reply);
						int count = rows >= 0 ? TdsWriter.DoneCount : 0;
						bool select = !Regex.IsMatch(statements[s], @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
						reply.Done(rpc ? (byte)0xFF : (byte)0xFD, (rpc ? TdsWriter.DoneMore : more) | count, Math.Max(rows, 0), select);
					}
					catch (Exception e)
					{
						// The message is SQLite's own text, not SQL Server's.
						reply.Error(string.Join(" ", e.Message.Split('\r', '\n').Where(l => l.Trim().Length > 0 && l != "SQLite error").Distinct()));
						if (rpc) reply.Done(0xFF, TdsWriter.DoneError | TdsWriter.DoneMore, 0);
						else reply.Done(TdsWriter.DoneError, 0);
						// The batch stops at the first failing statement, whereas SQL Server goes
						// on to the next statement after most statement-level errors.
						break;
					}
				}
				if (rpc) { reply.ReturnStatus(0); reply.Done(0xFE, reply.Failed ? TdsWriter.DoneError : 0, 0); }
				else if (statements.Count == 0) reply.Done(0, 0);
			}
		}

		/// <summary>Returns the rows read or changed, or -1 for a statement that counts none.</summary>
		long RunStatement(string sql, List<KeyValuePair<string, object>> parameters, TdsWriter reply)
		{
			using (var command = new SqliteCommand(sql, _db))
			{
				if (parameters != null)
					foreach (Match m in Regex.Matches(sql, @"@\w+"))
					{
						var p = parameters.FirstOrDefault(x => string.Equals(x.Key, m.Value, StringComparison.OrdinalIgnoreCase));
						if (p.Key != null && !command.Parameters.Contains(m.Value))
							command.Parameters.Add(new SqliteParameter(m.Value, p.Value ?? DBNull.Value));
					}
				using (SqliteDataReader reader = command.ExecuteReader())
				{
					if (reader.FieldCount == 0)
					{
						reader.Close();
						if (!Regex.IsMatch(sql, @"^\s*(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase)) return -1;
						using (var changes = new SqliteCommand("SELECT changes()", _db)) return Convert.ToInt64(changes.ExecuteScalar());
					}
					var rows = new List<object[]>();
					while (reader.Read())
					{
						var values = new object[reader.FieldCount];
						reader.GetValues(values);
						rows.Add(values);
					}
					var names = new string[reader.FieldCount];
					var kinds = new Kind[reader.FieldCount];
					for (int i = 0; i < names.Length; i++)
					{
						names[i] = reader.GetName(i);
						kinds[i] = KindOf(reader.GetDataTypeName(i), rows.Select(r => r[i]));
					}
					reply.Columns(names, kinds);
					foreach (object[] row in rows) reply.Row(row, kinds);
					return rows.Count;
				}
			}
		}

		/// <summary>The SQL Server type of a column: its declared type, else the type of its values.</summary>
		static Kind KindOf(string declared, IEnumerable<object> values)
		{
			string type = Regex.Replace((declared ?? "").ToLowerInvariant(), @"\s*\(.*$", "");
			switch (type)
			{
				case "tinyint": return Kind.TinyInt;
				case "smallint": return Kind.SmallInt;
				case "int": case "integer": return Kind.Int;
				case "bigint": return Kind.BigInt;
				case "bit": return Kind.Bit;
				case "float": case "real": case "double": return Kind.Float;
				case "datetimeoffset": return Kind.DateTimeOffset;
				case "nvarchar": case "varchar": case "ntext": case "text": case "nchar": case "char": return Kind.Text;
			}
			// A column with no declared type has its type guessed from the values here, so an
			// all-null expression becomes text, whereas SQL Server types an expression from its
			// operands.
			var present = values.Where(v => v != null && !(v is DBNull)).ToList();
			if (present.Count == 0) return Kind.Text;
			if (present.All(v => v is long || v is int || v is short || v is byte))
				return present.All(v => Convert.ToInt64(v) >= int.MinValue && Convert.ToInt64(v) <= int.MaxValue) ? Kind.Int : Kind.BigInt;
			if (present.All(v => v is double || v is float || v is long || v is int)) return Kind.Float;
			if (present.All(v => v is bool)) return Kind.Bit;
			if (present.All(v => v is byte[])) return Kind.Binary;
			return Kind.Text;
		}
	}

	/// <summary>The T-SQL that the code sends, rewritten for SQLite.</summary>
	static class Dialect
	{
		const char Mark = '\u0001';

		/// <summary>Splits a batch at the semicolons outside strings and at GO lines.</summary>
		public static List<string> Split(string batch)
		{
			var literals = new List<string>();
			string masked = Mask(batch, literals);
			return Regex.Split(masked, @";|^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
				.Where(s => s.Trim().Length > 0).Select(s => Unmask(s, literals)).ToList();
		}

		public static string Rewrite(string sql)
		{
			var literals = new List<string>();
			string s = Mask(sql, literals);
			const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
			s = Regex.Replace(s, @"\[?INFORMATION_SCHEMA\]?\s*\.\s*\[?COLUMNS\]?", "INFORMATION_SCHEMA_COLUMNS", I);
			// SqlConnection.GetSchema("Columns", ...) of SQL Server 2008 and later
			s = Regex.Replace(s, @"^\s*EXEC\s+sys\.sp_columns_managed\b.*", "SELECT * FROM INFORMATION_SCHEMA_COLUMNS WHERE (@Table IS NULL OR TABLE_NAME = @Table)" +
				" AND (@Column IS NULL OR COLUMN_NAME = @Column) ORDER BY TABLE_NAME, ORDINAL_POSITION", I);
			s = Regex.Replace(s, @"\[?dbo\]?\s*\.(?=\s*\[?\w)", "", I);
			s = Regex.Replace(s, @"@@IDENTITY|\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", I);
			// This yields text in local time, while SQL Server's GETDATE returns a datetime value.
			s = Regex.Replace(s, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", I);
			s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", I);
			// SQLite's LENGTH counts trailing spaces, while SQL Server's LEN ignores them.
			s = Regex.Replace(s, @"\bLEN\s*\(", "LENGTH(", I);
			s = Regex.Replace(s, @"\bLEFT\s*\(", "LEFTSTR(", I);
			s = Regex.Replace(s, @"\bDATEPART\s*\(\s*(\w+)\s*,", "DATEPART('$1',", I);
			s = Regex.Replace(s, @"\bN(?=" + Mark + ")", "");
			// (SELECT x AS [text()] FROM ... FOR XML PATH('')) joins the rows' x into one string
			s = Regex.Replace(s, @"SELECT\s+((?:(?!\bSELECT\b).)*?)\s+AS\s+\[text\(\)\](.*?)\s*FOR\s+XML\s+PATH\s*\(\s*" + Mark + @"(\d+)" + Mark + @"\s*\)",
				m => "SELECT group_concat(x, " + Mark + m.Groups[3].Value + Mark + ") FROM (SELECT " + m.Groups[1].Value + " AS x " + m.Groups[2].Value + ")", I);
			// + beside a string is concatenation
			s = Regex.Replace(s, @"\+(?=\s*" + Mark + ")", "||");
			s = Regex.Replace(s, "(?<=" + Mark + @"\d+" + Mark + @"\s*)\+", "||");
			s = Top(s);
			if (Regex.IsMatch(s, @"^\s*CREATE\s+TABLE\b", I))
			{
				s = Regex.Replace(s, @"\bINT\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
				s = Regex.Replace(s, @"\b(N?VARCHAR\s*\(\s*(?:\d+|MAX)\s*\)|N?CHAR\s*\(\s*\d+\s*\)|N?TEXT\b)", "$1 COLLATE NOCASE", I);
			}
			return Unmask(s, literals);
		}

		/// <summary>SELECT TOP n / TOP(n) ... becomes SELECT ... LIMIT n, at the end of that SELECT.</summary>
		static string Top(string s)
		{
			Match m;
			while ((m = Regex.Match(s, @"\bSELECT\s+(DISTINCT\s+)?(TOP\s*(\(([^()]*)\)|(\d+)))", RegexOptions.IgnoreCase)).Success)
			{
				string limit = m.Groups[4].Success ? m.Groups[4].Value : m.Groups[5].Value;
				Group top = m.Groups[2];
				int end = top.Index + top.Length, depth = 0;
				for (; end < s.Length; end++)
				{
					if (s[end] == '(') depth++;
					else if (s[end] == ')' && depth-- == 0) break;
				}
				s = s.Substring(0, top.Index) + s.Substring(top.Index + top.Length, end - top.Index - top.Length) + " LIMIT " + limit + " " + s.Substring(end);
			}
			return s;
		}

		static string Mask(string sql, List<string> literals)
		{
			// strings become numbered marks, comments spaces
			return Regex.Replace(sql, @"'(?:[^']|'')*'|--[^\n]*|/\*.*?\*/", m =>
			{
				if (m.Value[0] != '\'') return " ";
				literals.Add(m.Value);
				return Mark + (literals.Count - 1).ToString(CultureInfo.InvariantCulture) + Mark;
			}, RegexOptions.Singleline);
		}

		static string Unmask(string sql, List<string> literals)
		{
			return Regex.Replace(sql, Mark + @"(\d+)" + Mark, m => literals[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]);
		}
	}

	[SqliteFunction(Name = "LEFTSTR", Arguments = 2, FuncType = FunctionType.Scalar)]
	class LeftFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] is DBNull || args[1] is DBNull) return null;
			string s = Convert.ToString(args[0], CultureInfo.InvariantCulture);
			// A negative length gives an empty string here, while SQL Server's LEFT raises an
			// error.
			return s.Substring(0, Math.Max(0, Math.Min(s.Length, Convert.ToInt32(args[1]))));
		}
	}

	[SqliteFunction(Name = "CONCAT", Arguments = -1, FuncType = FunctionType.Scalar)]
	class ConcatFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			return string.Concat(args.Select(a => a is DBNull ? "" : a is double ? ((double)a).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(a, CultureInfo.InvariantCulture)));
		}
	}

	/// <summary>STR(number, length, decimals): right-aligned, or stars when it doesn't fit.</summary>
	[SqliteFunction(Name = "STR", Arguments = -1, FuncType = FunctionType.Scalar)]
	class StrFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] is DBNull) return null;
			int length = args.Length > 1 ? Convert.ToInt32(args[1]) : 10, decimals = args.Length > 2 ? Convert.ToInt32(args[2]) : 0;
			string s = Convert.ToDouble(args[0], CultureInfo.InvariantCulture).ToString("F" + decimals, CultureInfo.InvariantCulture);
			return s.Length > length ? new string('*', length) : s.PadLeft(length);
		}
	}

	/// <summary>BINARY_CHECKSUM(text): a hash of the text, an int.</summary>
	[SqliteFunction(Name = "BINARY_CHECKSUM", Arguments = 1, FuncType = FunctionType.Scalar)]
	class ChecksumFunction : SqliteFunction
	{
		/// <summary>
		/// Only one argument is accepted, while SQL Server's BINARY_CHECKSUM takes a list of
		/// expressions or *.
		/// </summary>
		public override object Invoke(object[] args)
		{
			if (args[0] is DBNull) return null;
			int h = 0;
			foreach (byte b in Encoding.Unicode.GetBytes(Convert.ToString(args[0], CultureInfo.InvariantCulture)))
				h = ((h << 4) | (int)((uint)h >> 28)) ^ b;
			return h;
		}
	}

	/// <summary>DATEPART(unit, date) of a date stored as text (datetimeoffset) or as an OLE Automation date.</summary>
	[SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
	class DatePartFunction : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[1] is DBNull) return null;
			DateTime d = args[1] is double || args[1] is long
				? DateTime.FromOADate(Convert.ToDouble(args[1]))
				: DateTimeOffset.Parse(Convert.ToString(args[1], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).DateTime;
			switch (Convert.ToString(args[0]).ToLowerInvariant())
			{
				case "year": case "yy": case "yyyy": return d.Year;
				case "quarter": case "qq": case "q": return (d.Month - 1) / 3 + 1;
				case "month": case "mm": case "m": return d.Month;
				case "dayofyear": case "dy": case "y": return d.DayOfYear;
				case "day": case "dd": case "d": return d.Day;
				case "week": case "wk": case "ww": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
				// Sunday is always day 1 here, whereas SQL Server numbers weekdays by its SET
				// DATEFIRST setting.
				case "weekday": case "dw": return (int)d.DayOfWeek + 1;
				case "hour": case "hh": return d.Hour;
				case "minute": case "mi": case "n": return d.Minute;
				case "second": case "ss": case "s": return d.Second;
				// Units that SQL Server also accepts, such as millisecond, iso_week and tzoffset,
				// fail here.
				default: throw new ArgumentException("DATEPART unit " + args[0] + " is not supported");
			}
		}
	}
}
