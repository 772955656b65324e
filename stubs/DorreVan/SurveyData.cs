// Stand-in for the analysis engine, an outside COM server (DorreVan): the survey data it works on.
// A survey is one XML file, named by the survey name that the code hands the engine (FilePath),
// looked up in DataDirectory, else in the folder of the DORREVAN_DATA environment variable, else
// in the current folder; ".xml" may be left off the name.
//
//   <survey>
//     <question shortcut="gender" caption="Gender" type="single">
//       <response code="1" caption="Man"/>
//       <response code="2" caption="Woman"/>
//     </question>
//     <question shortcut="age" caption="Age" type="numeric"/>
//     <interview gender="1" age="34"/>
//   </survey>
//
// Types: chapter, numeric, multiple, open, single, datetime. A question nested in another is one
// indent deeper. An interview answers a question through the attribute named by its shortcut:
// a response code (several joined with ';' for a multiple question), a number or a text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace DorreVan
{
	internal class SurveyQuestion
	{
		public int Index;
		public int Indent;
		public int Type;
		public string Shortcut;
		public string Caption;
		public string ShortCaption;
		public readonly List<string[]> Responses = new List<string[]>();

		/// <summary>The engine's id of the "not asked" response of a closed question.</summary>
		public const int NotAsked = -2;

		public bool IsClosed { get { return Type == 4 || Type == 7; } }

		public static double? Number(string text)
		{
			double number;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
		}

		/// <summary>An answer as the engine's raw data gives it.</summary>
		public string RawValue(string answer)
		{
			if (IsClosed)
				return answer == null ? Responses.Count.ToString(CultureInfo.InvariantCulture)
					: string.Join(";", ResponseIds(answer).Select(id => (id - 1).ToString(CultureInfo.InvariantCulture)).ToArray());
			if (answer == null) return Type == 5 ? string.Empty : "-999999.99";
			DateTime date;
			if (Type == 8 && DateTime.TryParse(answer, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return date.ToOADate().ToString(CultureInfo.InvariantCulture);
			return answer;
		}

		/// <summary>Response ids (1-based positions) of an answer.</summary>
		public IEnumerable<int> ResponseIds(string answer)
		{
			foreach (string code in answer.Split(';'))
			{
				int i = Responses.FindIndex(r => r[0] == code.Trim());
				if (i >= 0) yield return i + 1;
			}
		}
	}

	internal class SurveyData
	{
		private static readonly Dictionary<string, SurveyData> Loaded = new Dictionary<string, SurveyData>();
		private static readonly string[] TypeNames = { "chapter", "numeric", "", "", "multiple", "open", "", "single", "datetime" };

		public readonly List<SurveyQuestion> Questions = new List<SurveyQuestion>();
		public readonly List<Dictionary<string, string>> Interviews = new List<Dictionary<string, string>>();
		public readonly Dictionary<int, SubPopulation> SubPopulations = new Dictionary<int, SubPopulation>();
		public readonly Dictionary<int, CalculatedQuestion> CalculatedQuestions = new Dictionary<int, CalculatedQuestion>();
		public int LastTemporaryId = -10000;
		public DateTime LoadTime;
		private DateTime _fileTime;

		/// <summary>Path of the data file of a survey name, or null when there is none.</summary>
		public static string Find(string name, string dataDirectory)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string folder = !string.IsNullOrEmpty(dataDirectory) ? dataDirectory
				: Environment.GetEnvironmentVariable("DORREVAN_DATA") ?? Directory.GetCurrentDirectory();
			string path = Path.Combine(folder, name);
			if (File.Exists(path)) return path;
			return File.Exists(path + ".xml") ? path + ".xml" : null;
		}

		/// <summary>The survey of a data file, read again when the file changed or when asked.</summary>
		public static SurveyData Load(string path, bool reload)
		{
			lock (Loaded)
			{
				SurveyData data;
				DateTime fileTime = File.GetLastWriteTimeUtc(path);
				if (!Loaded.TryGetValue(path, out data))
				{
					data = new SurveyData();
					Loaded[path] = data;
					reload = true;
				}
				if (reload || data._fileTime != fileTime)
				{
					data.Read(path);
					data._fileTime = fileTime;
				}
				return data;
			}
		}

		private void Read(string path)
		{
			var doc = new XmlDocument();
			doc.Load(path);
			Questions.Clear();
			Interviews.Clear();
			ReadQuestions(doc.DocumentElement, 0);
			foreach (XmlElement interview in doc.DocumentElement.SelectNodes("interview"))
				Interviews.Add(interview.Attributes.Cast<XmlAttribute>().ToDictionary(a => a.Name, a => a.Value));
			LoadTime = DateTime.Now;
		}

		private void ReadQuestions(XmlElement parent, int indent)
		{
			foreach (XmlElement node in parent.SelectNodes("question"))
			{
				var q = new SurveyQuestion
				{
					Index = Questions.Count,
					Indent = indent,
					Shortcut = node.GetAttribute("shortcut"),
					Caption = node.GetAttribute("caption"),
					ShortCaption = node.GetAttribute("short"),
					Type = Array.IndexOf(TypeNames, node.GetAttribute("type").ToLowerInvariant())
				};
				if (q.Type < 0) throw new InvalidDataException("Unknown type of question " + q.Shortcut);
				foreach (XmlElement response in node.SelectNodes("response"))
					q.Responses.Add(new[] { response.GetAttribute("code"), response.GetAttribute("caption") });
				Questions.Add(q);
				ReadQuestions(node, indent + 1);
			}
		}

		public SurveyQuestion Question(object index)
		{
			int i;
			if (index == null || !int.TryParse(Convert.ToString(index, CultureInfo.InvariantCulture), out i)) return null;
			return i >= 0 && i < Questions.Count ? Questions[i] : null;
		}

		public SurveyQuestion QuestionByShortcut(string shortcut)
		{
			return Questions.FirstOrDefault(q => string.Equals(q.Shortcut, shortcut, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The answer of an interview to a question, or null when not answered.</summary>
		public static string Answer(Dictionary<string, string> interview, SurveyQuestion q)
		{
			string value;
			return interview.TryGetValue(q.Shortcut, out value) && value.Trim() != string.Empty ? value : null;
		}

		/// <summary>Interviews that gave each response of a closed question, by response id.</summary>
		public int[] Counts(SurveyQuestion q)
		{
			var counts = new int[q.Responses.Count];
			foreach (var interview in Interviews)
			{
				string answer = Answer(interview, q);
				if (answer == null) continue;
				foreach (int id in q.ResponseIds(answer)) counts[id - 1]++;
			}
			return counts;
		}
	}
}
