/*
 * Holds the merge options for a cross-tab run as a tree of private option objects. Each object can
 * load itself from an XML node, write itself back with ToXml, and produce an independent copy with
 * Clone. MergeOptions is the root: LoadXml sends each child element, by name, to the constructor
 * of the matching part, and ToXml joins the parts' own XML in a fixed order. ToAVSMergeOptions
 * flattens the tree into a DorreVan.MergeOptions object, turning booleans into ints and passing
 * header and footer text through a keyword interpreter. ToJSON groups settings into rows, columns,
 * edges, calculations, results and raw data, and compares them with a freshly built default
 * instance so that, unless verbose, only changed values are written.
 */
#region

using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.Security;
using VelsaTix.Security.XSS;
using VelsaTix.Survey.Scripting;
using DorreVan;
using Converter = MelveZo.Converter;
using MathUsefull = MelveZo.MathUsefull;

#endregion

namespace VelsaTix.Survey.UserData
{
	public static partial class MergeOptionsFactory
	{
		#region MergeOptionsCleanup

		#region Nested type: MergeOptionsCleanup

		/// <summary>
		/// Wraps a single cleanup script that is passed on unchanged: ToAVSMergeOptions sends it as
		/// strCleanupScript, and the JSON results section writes it as cleanupScript. An absent
		/// script is held as an empty string, not null, so callers can compare it with
		/// string.Empty.
		/// </summary>
		private class MergeOptionsCleanup : IMergeOptionsCleanup
		{
			public MergeOptionsCleanup()
			{
				CleanupScript = string.Empty;
			}

			/// <summary>
			/// InnerText joins all text and CDATA content of the node. The split CDATA sections
			/// that ToXml writes therefore read back as one string, with the original "]]&gt;"
			/// restored. An element with no content gives an empty script.
			/// </summary>
			public MergeOptionsCleanup(XmlNode node) : this()
			{
				CleanupScript = node.InnerText;
			}

			public string ToXml()
			{
				// A whitespace-only script writes nothing at all, so on reload the script comes
				// back as an empty string rather than the whitespace. The script is placed
				// inside CDATA; any "]]>" in it is split across two adjacent sections.
				return !string.IsNullOrWhiteSpace(CleanupScript) ? "<Cleanup><![CDATA[" + CleanupScript.Replace("]]>", "]]]]><![CDATA[>") + "]]></Cleanup>" : "";
			}

			/// <summary>
			/// The script string is the only state, and strings are immutable, so copying the
			/// reference is a full copy.
			/// </summary>
			public IMergeOptionsCleanup Clone()
			{
				return new MergeOptionsCleanup
				       	{
				       		CleanupScript = CleanupScript
				       	};
			}

			#region IMergeOptionsCleanup Members

			/// <summary>
			/// Stays empty unless the node constructor or a caller sets it. The JSON results
			/// section compares it with the default instance's empty script, so any text, even
			/// whitespace, shows up in JSON output.
			/// </summary>
			public string CleanupScript { get; set; }

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsChart

		#region Nested type: MergeOptionsChart

		[Serializable]
		private partial class MergeOptionsChart : MergeOptionsBreaksBase, IMergeOptionsChart
		{
            /// <summary>
            /// The base constructor runs before this empty body and sets all four break flags to
            /// false. A chart with no XML is therefore unbroken and untransposed.
            /// </summary>
            public MergeOptionsChart()
            {
            }

			/// <summary>
			/// Reads the shared break flags under the chart's own attribute names, BreakRow and
			/// BreakCol. BreakOrder and Transpose use the same literal names as the table Breaks
			/// element. A Charts element and a Breaks element differ only in their tag and their
			/// row and column attribute names. This constructor does not chain to this(), but the
			/// protected base constructor still supplies the defaults before the attributes are
			/// read.
			/// </summary>
			public MergeOptionsChart(XmlNode node)
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				FromXmlAttributes(nodeAttributes, XmlMapChart.BreakRow, XmlMapChart.BreakColumn);
			}

			/// <summary>
			/// Writes a self-closing Charts element. Its attributes come from ToXmlAttributes with
			/// the same names the node constructor reads, so a written chart loads back with the
			/// same four flags.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapChart.Chart);
                builder.Append(ToXmlAttributes(XmlMapChart.BreakRow, XmlMapChart.BreakColumn));
                builder.Append("/>");
                return builder.ToString();
			}

			#region IMergeOptionsChart Members

			/// <summary>
			/// Starts from a default chart, then lets the base Clone copy the four break flags,
			/// which are the chart's whole state.
			/// </summary>
			public IMergeOptionsChart Clone()
			{
				var clone = new MergeOptionsChart();
				Clone(clone);
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsAdvancedSorts

		#region Nested type: MergeOptionsAdvancedSorts

		private partial class MergeOptionsAdvancedSorts : RowColEdge<IMergeOptionsAdvancedSort>, IMergeOptionsAdvancedSorts
		{
			/// <summary>
			/// Kept so Clone can build the copy with the same context. It is also handed to every
			/// MergeOptionsAdvancedSort, which needs it for question lookups.
			/// </summary>
			private readonly IContext _context;

			/// <summary>
			/// Row, Column and Edge come from the RowColEdge base. Each gets an unset sort whose
			/// CalculationCode is -1, so a fresh instance writes no XML and, unless verbose, no
			/// JSON.
			/// </summary>
			public MergeOptionsAdvancedSorts(IContext context)
			{
				_context = context;
				Row = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Row);
				Column = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Column);
				Edge = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Edge);
			}

			/// <summary>
			/// Starts from the same three unset sorts, so any axis missing from the node keeps its
			/// default. A null node returns at the check below with all three defaults in place.
			/// </summary>
			public MergeOptionsAdvancedSorts(IContext context, XmlNode node, IXTabDefinitionContext definitionContext)
			{
				_context = context;
				Row = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Row);
				Column = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Column);
				Edge = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Edge);

				if (node == null) return;
				// Children are matched by exact element name. If one axis element appears twice,
				// the later one replaces the earlier. Elements with other names are skipped.
				for (int index = 0; index < node.ChildNodes.Count; index++)
				{
					if (node.ChildNodes[index].Name == XmlMapAdvancedSorts.Row)
					{
						Row = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Row, node.ChildNodes[index], definitionContext);
					}
					if (node.ChildNodes[index].Name == XmlMapAdvancedSorts.Column)
					{
						Column = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Column, node.ChildNodes[index], definitionContext);
					}
					if (node.ChildNodes[index].Name == XmlMapAdvancedSorts.Edge)
					{
						Edge = new MergeOptionsAdvancedSort(context, XmlMapAdvancedSorts.Edge, node.ChildNodes[index], definitionContext);
					}
				}
			}

			#region IMergeOptionsAdvancedSorts Members

			/// <summary>
			/// An axis whose CalculationCode is -1 returns an empty string. The AdvancedSorts
			/// wrapper is written only if at least one axis has a sort; with all three unset the
			/// result is empty and MergeOptions.ToXml writes no AdvancedSorts element.
			/// </summary>
			public string ToXml()
			{
				string xml = Row.ToXml() + Column.ToXml() + Edge.ToXml();
				if (xml == "") return "";
				return "<" + XmlMapAdvancedSorts.AdvancedSorts + ">" + xml + "</" + XmlMapAdvancedSorts.AdvancedSorts + ">";
			}

			/// <summary>
			/// The constructor builds three default sorts that the initializer replaces at once
			/// with deep copies of this instance's sorts. The copy and the original never share a
			/// sort object.
			/// </summary>
			public IMergeOptionsAdvancedSorts Clone()
			{
				return new MergeOptionsAdvancedSorts(_context)
				       	{
				       		Row = Row.Clone(),
				       		Column = Column.Clone(),
				       		Edge = Edge.Clone()
				       	};
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsAdvancedSort

		[Serializable]
		private partial class MergeOptionsAdvancedSort : IMergeOptionsAdvancedSort
		{
			private readonly IContext _context;
			/// <summary>
			/// _questionKey and _questionShortcut name the same question in two ways.
			/// FixQuestionKeyShortcut keeps them in step, and each property setter clears the other
			/// field before resolving from the one it was given.
			/// </summary>
			private string _questionKey;
			private string _questionShortcut;
			/// <summary>
			/// The element name ToXml uses for this axis (Row, Column or Edge). The constructor
			/// sets it and Clone carries it over.
			/// </summary>
			private string _tagName = string.Empty;

			/// <summary>
			/// Builds an unset sort. Properties start from the ItemPropertiesFactory defaults, and
			/// Init sets CalculationCode to -1, which every output path in this class treats as no
			/// sort.
			/// </summary>
			public MergeOptionsAdvancedSort(IContext context, string tagName)
			{
				_context = context;
                Properties = ItemPropertiesFactory.GetDefault(context);
				Init(tagName);
			}

			/// <summary>
			/// Parses the sort from the node's child elements. Numeric fields are set only when the
			/// text is non-empty and passes MathUsefull.IsNumber, so an empty or non-numeric value
			/// leaves the Init default. Scripts likewise stay "" when their element is empty.
			/// Unknown child names fall through the switch and are ignored.
			/// </summary>
			public MergeOptionsAdvancedSort(IContext context, string tagName, XmlNode node, IXTabDefinitionContext definitionContext)
			{
				_context = context;
				Properties = ItemPropertiesFactory.GetDefault(context);
				Init(tagName);
				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					XmlNode child = node.ChildNodes[i];
					switch (child.Name)
					{
						case XmlMapAdvancedSorts.CalcCode:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
								// A stored CalcCode of -1 reads back as an unset sort, the same as
								// a missing element.
								CalculationCode = Converter.ToInt(child.InnerText);
							}
							break;
						case XmlMapAdvancedSorts.Script:
							if (!string.IsNullOrEmpty(child.InnerText))
							{
								Script = child.InnerText;
							}
							break;
						case XmlMapAdvancedSorts.BaseScript:
							if (!string.IsNullOrEmpty(child.InnerText))
							{
								BaseScript = child.InnerText;
							}
							break;
						case XmlMapAdvancedSorts.Shortcut:
							// Shortcut and key are stored as read, even when empty. They are
							// reconciled once after the loop, not here.
							_questionShortcut = child.InnerText;
							break;
						case XmlMapAdvancedSorts.QuestionKey:
							_questionKey = child.InnerText;
							break;
						case XmlMapAdvancedSorts.Response:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
								ResponseIndex = Converter.ToInt(child.InnerText);
							}
							break;
						case XmlMapAdvancedSorts.Ascending:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
								// The check only lets through text that MathUsefull.IsNumber
								// accepts, such as the "1" or "0" that ToXml writes. Any other
								// text leaves Ascending at its Init value of false.
								Ascending = Converter.ToBoolean(child.InnerText);
							}
							break;
						case XmlMapAdvancedSorts.Level:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
								// Level, sub-population, weighting and universe are stored on
								// Properties, not on the sort. ToXml writes them back only when
								// Properties is not at its default.
								Properties.LevelId = Converter.ToInt(child.InnerText);
							}
							break;
						case XmlMapAdvancedSorts.SubPopulation:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
								// If the definition context knows the stored sub-population id,
								// the id is replaced by the Id of the object it returns. An id the
								// context does not contain is kept exactly as read.
								Properties.SubPopulationId = Converter.ToInt(child.InnerText);
								if (definitionContext.ContainsSubPopulation(Properties.SubPopulationId))
								{
									ISubPopulation subPopulation = definitionContext.GetSubPopulation(Properties.SubPopulationId);
									if (subPopulation != null) Properties.SubPopulationId = subPopulation.Id;
								}
							}
							break;
						case XmlMapAdvancedSorts.Weighting:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
                                Properties.WeightingId = Converter.ToInt(child.InnerText);
                            }
							break;
						case XmlMapAdvancedSorts.Universe:
							if (!string.IsNullOrEmpty(child.InnerText) && MathUsefull.IsNumber(child.InnerText))
							{
								// Universe ids go through the same sub-population lookup as
								// SubPopulation ids, so a universe is also resolved against the
								// definition context's sub-populations.
								Properties.UniverseId = Converter.ToInt(child.InnerText);
								if (definitionContext.ContainsSubPopulation(Properties.UniverseId))
								{
									ISubPopulation universe = definitionContext.GetSubPopulation(Properties.UniverseId);
									if (universe != null) Properties.UniverseId = universe.Id;
								}
							}
							break;
					}
				}
				// Runs once after all children are read. This way a key and a shortcut read in
				// either order are reconciled together, with the key taking priority.
				FixQuestionKeyShortcut();
			}

			/// <summary>
			/// Resets every field except Properties to the unset state. Both constructors assign
			/// Properties themselves before calling this.
			/// </summary>
			private void Init(string tagName)
			{
				_tagName = tagName;
				CalculationCode = -1;
				_questionKey = "";
				_questionShortcut = "";
				ResponseIndex = 0;
				Script = "";
				BaseScript = "";
				Ascending = false;
			}

			/// <summary>
			/// Resolves the question and keeps key and shortcut in step. It tries the key first
			/// through GetQuestionByShortcutOrKey and, on success, refreshes the shortcut from that
			/// question. Only when the key is empty or finds nothing does it look up the shortcut
			/// and refresh the key. When neither resolves, both fields keep their text and null is
			/// returned. For example, key "" and a resolvable shortcut sets the key to that
			/// question's Key.
			/// </summary>
			private IQuestion FixQuestionKeyShortcut()
			{
				IQuestion question;
				if (!string.IsNullOrEmpty(_questionKey))
				{
					question = QuestionFactory.GetQuestionByShortcutOrKey(_context, _questionKey);
					if (question != null)
					{
						_questionShortcut = question.Shortcut;
						return question;
					}
				}
				if (string.IsNullOrEmpty(_questionShortcut)) return null;
				question = QuestionFactory.GetQuestionByShortcut(_context, _questionShortcut);
				if (question != null)
				{
					_questionKey = question.Key;
					return question;
				}
				return null;
			}

			#region IMergeOptionsAdvancedSort Members

			/// <summary>
			/// Uses the tag-name constructor, which runs Init and creates fresh default Properties,
			/// then overwrites every field. Key and shortcut are assigned to the fields directly,
			/// so the copy runs no question lookup. Properties goes through its own Clone rather
			/// than being shared by reference.
			/// </summary>
			public IMergeOptionsAdvancedSort Clone()
			{
				return new MergeOptionsAdvancedSort(_context, _tagName)
				       	{
				       		Ascending = Ascending,
				       		CalculationCode = CalculationCode,
							Properties = Properties.Clone(),
				       		_questionKey = _questionKey,
				       		_questionShortcut = _questionShortcut,
				       		ResponseIndex = ResponseIndex,
				       		Script = Script,
				       		BaseScript = BaseScript
				       	};
			}

			/// <summary>
			/// Reconciles key and shortcut first so the written pair matches. An unset sort
			/// (CalculationCode -1) writes nothing. Script, base script and question names go into
			/// element text and are HTML-encoded with Converter.HTMLEncode. Ascending is always
			/// written as 1 or 0, which the parser's numeric check accepts.
			/// </summary>
			public string ToXml()
			{
				FixQuestionKeyShortcut();
				if (CalculationCode == -1) return String.Empty;
				StringBuilder result = new StringBuilder();
				result.Append("<" + _tagName + ">");
				result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.CalcCode, CalculationCode);
				if (Script != "")
				{
					result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Script, Converter.HTMLEncode(Script));
				}
				if (BaseScript != "")
				{
					result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.BaseScript, Converter.HTMLEncode(BaseScript));
				}
				// Shortcut, key and response index are written only when a key is known. A
				// shortcut that never resolved to a key is therefore not saved, and on reload
				// ResponseIndex falls back to 0.
				if (QuestionKey != string.Empty)
				{
					result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Shortcut, Converter.HTMLEncode(QuestionShortcut));
					result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.QuestionKey, Converter.HTMLEncode(QuestionKey));
					result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Response, ResponseIndex);
				}
				result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Ascending, Ascending ? "1" : "0");
				// The property ids are written only when Properties is not at its default. Within
				// that block, each id equal to -10 is left out. On reload a missing id keeps the
				// ItemPropertiesFactory default.
				if (!Properties.IsDefault())
				{
					if (Properties.LevelId != -10)
					{
						result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Level, Properties.LevelId);
					}
					if (Properties.SubPopulationId != -10)
					{
						result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.SubPopulation, Properties.SubPopulationId);
					}
					if (Properties.WeightingId != -10)
					{
						result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Weighting, Properties.WeightingId);
					}
					if (Properties.UniverseId != -10)
					{
						result.AppendFormat("<{0}>{1}</{0}>", XmlMapAdvancedSorts.Universe, Properties.UniverseId);
					}
				}
				result.Append("</" + _tagName + ">");
				return result.ToString();
			}

			/// <summary>
			/// Assigning a key clears the shortcut and derives it again from the key. If the key
			/// does not resolve, the shortcut stays empty, but the key is kept and still written by
			/// ToXml.
			/// </summary>
			public string QuestionKey
			{
				get { return _questionKey; }
				set
				{
					_questionKey = value;
					_questionShortcut = "";
					FixQuestionKeyShortcut();
				}
			}

			/// <summary>
			/// Assigning a shortcut clears the key and derives it again from the shortcut. An
			/// unknown shortcut leaves the key empty, so ToXml will then drop the question and the
			/// JSON writer will omit it.
			/// </summary>
			public string QuestionShortcut
			{
				get { return _questionShortcut; }
				set
				{
					_questionShortcut = value;
					_questionKey = "";
					FixQuestionKeyShortcut();
				}
			}

			/// <summary>
			/// Index of the response used by the sort. It starts at 0 and is only saved when a
			/// question key is set.
			/// </summary>
			public int ResponseIndex { get; set; }

			public bool Ascending { get; set; }

			/// <summary>
			/// -1 marks the sort as unset. ToXml, ToAVSResponseAdvancedSort and SetJSONAdvancedSort
			/// all test for exactly this value.
			/// </summary>
			public int CalculationCode
			{
				get;
				set;
			}

			public string Script { get; set; }

			public string BaseScript { get; set; }

            public IItemProperties Properties { get; set; }

			/// <summary>
			/// Builds the engine-side description. An unset sort returns a default-constructed
			/// response without touching the question. Otherwise the question is resolved again,
			/// and nQuestion is filled only when it is found, keeping the response's own default
			/// otherwise.
			/// </summary>
			public ProfileAdvancedSortResponse ToAVSResponseAdvancedSort()
			{
				var result = new ProfileAdvancedSortResponse();
				if (CalculationCode == -1) return result;
				IQuestion question = FixQuestionKeyShortcut();
				result.nCalcCode = CalculationCode;
				result.strScript = Script;
                result.strBaseScript = BaseScript;
				if (question != null)
				{
					result.nQuestion = question.Id;
				}
				result.nResponse = ResponseIndex;
				result.isAscending = Ascending ? 1 : 0;
				// Properties are converted with ToLSWURun and copied into the response's existing
				// lwuRun object rather than replacing that field.
				result.lwuRun.CopyObject(Properties.ToLSWURun());
				return result;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsBreaks

		#region Nested type: MergeOptionsBreaksBase

		/// <summary>
		/// Holds the four break flags shared by table breaks and chart breaks. Subclasses pick the
		/// attribute names for the row and column flags and pass them to FromXmlAttributes and
		/// ToXmlAttributes, so one class serves both element layouts.
		/// </summary>
		[Serializable]
		private abstract class MergeOptionsBreaksBase : IMergeOptionsBreaksBase
		{
			protected MergeOptionsBreaksBase()
			{
				OnePagePerQuestionInRow = false;
				OnePagePerQuestionInColumn = false;
				BreakRowFirst = false;
				Transpose = false;
			}

			/// <summary>
			/// Reads each flag through Converter.GetXmlValue, passing the current value, which here
			/// is still the constructor default of false. BreakOrder and Transpose are fixed
			/// literal names and do not depend on the subclass.
			/// </summary>
			protected void FromXmlAttributes(XmlAttributeCollection attributes, string breakRowAttName, string breakColAttName)
			{
				OnePagePerQuestionInRow = Converter.GetXmlValue(OnePagePerQuestionInRow, attributes[breakRowAttName]);
				OnePagePerQuestionInColumn = Converter.GetXmlValue(OnePagePerQuestionInColumn, attributes[breakColAttName]);
				BreakRowFirst = Converter.GetXmlValue(BreakRowFirst, attributes["BreakOrder"]);
				Transpose = Converter.GetXmlValue(Transpose, attributes["Transpose"]);
			}

			/// <summary>
			/// Returns only attribute text, with no element name or closing bracket, so the caller
			/// wraps it. The two names must be the same pair the caller gives FromXmlAttributes, or
			/// the row and column flags will not read back.
			/// </summary>
			protected string ToXmlAttributes(string breakRowAttName, string breakColAttName)
			{
                StringBuilder result = new StringBuilder();
                result.Append(Converter.GetXmlAttribute(breakRowAttName, OnePagePerQuestionInRow));
                result.Append(Converter.GetXmlAttribute(breakColAttName, OnePagePerQuestionInColumn));
                result.Append(Converter.GetXmlAttribute("BreakOrder", BreakRowFirst));
                result.Append(Converter.GetXmlAttribute("Transpose", Transpose));
                return result.ToString();
			}

			/// <summary>
			/// Copies the flags into an object the caller has already created. This lets
			/// MergeOptionsChart and MergeOptionsBreaks finish their own Clone without repeating
			/// the list.
			/// </summary>
			protected void Clone(IMergeOptionsBreaksBase refobject)
			{
				refobject.BreakRowFirst = BreakRowFirst;
				refobject.OnePagePerQuestionInColumn = OnePagePerQuestionInColumn;
				refobject.OnePagePerQuestionInRow = OnePagePerQuestionInRow;
				refobject.Transpose = Transpose;
			}

			#region IMergeOptionsBreaksBase Members

			public bool OnePagePerQuestionInRow { get; set; }

			public bool OnePagePerQuestionInColumn { get; set; }

			public bool BreakRowFirst { get; set; }

			public bool Transpose { get; set; }

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsBreaks

		[Serializable]
		private partial class MergeOptionsBreaks : MergeOptionsBreaksBase, IMergeOptionsBreaks
		{
			/// <summary>
			/// Defaults: totals are copied into breaks, superposable questions are grouped in rows
			/// and CalculationAlignment is 1; every other flag is false. In non-verbose mode the
			/// JSON writers compare against exactly these values to decide what to leave out.
			/// </summary>
			public MergeOptionsBreaks()
			{
				OverrideSubPopulations = false;
				OnePageForEveryThing = false;
				RunBrokenTabsIndependently = false;
				CopyTotalColumnInBreaks = true;
				CopyTotalRowsInBreaks = true;
				BreakAccordingToPageLayout = false;
				GroupSuperposableQuestionInRows = true;
				OnePagePerResponseInEdge = false;
				OnePagePerQuestionInEdge = false;
				CalculationAlignment = 1;
				NestEdges = false;
			}

			/// <summary>
			/// Chains to the defaults first, so every attribute missing from the node keeps its
			/// default value.
			/// </summary>
			public MergeOptionsBreaks(XmlNode node) : this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				FromXmlAttributes(nodeAttributes, XmlMapBreaks.Row, XmlMapBreaks.Column);
				CalculationAlignment = Converter.GetXmlValue(CalculationAlignment, nodeAttributes[XmlMapBreaks.CalculationAlign]);
				OnePagePerQuestionInEdge = Converter.GetXmlValue(OnePagePerQuestionInEdge, nodeAttributes[XmlMapBreaks.Edge]);
				OnePagePerResponseInEdge = Converter.GetXmlValue(OnePagePerResponseInEdge, nodeAttributes[XmlMapBreaks.EdgeResponse]);
				// BreakAccordingToPageLayout is set to false here rather than read. The
				// BreakOnLayout attribute that ToXml writes never changes it on reload.
				BreakAccordingToPageLayout = false;
				CopyTotalRowsInBreaks = Converter.GetXmlValue(CopyTotalRowsInBreaks, nodeAttributes[XmlMapBreaks.CopyTotalRow]);
				CopyTotalColumnInBreaks = Converter.GetXmlValue(CopyTotalColumnInBreaks, nodeAttributes[XmlMapBreaks.CopyTotalColumn]);
				RunBrokenTabsIndependently = Converter.GetXmlValue(RunBrokenTabsIndependently, nodeAttributes[XmlMapBreaks.IndependentTables]);
				GroupSuperposableQuestionInRows = Converter.GetXmlValue(GroupSuperposableQuestionInRows, nodeAttributes[XmlMapBreaks.GroupSuperposableQuestion]);
				OnePageForEveryThing = Converter.GetXmlValue(OnePageForEveryThing, nodeAttributes[XmlMapBreaks.OnePageForEverything]);
				OverrideSubPopulations = Converter.GetXmlValue(OverrideSubPopulations, nodeAttributes[XmlMapBreaks.OverwriteSubPopulation]);
				NestEdges = Converter.GetXmlValue(NestEdges, nodeAttributes[XmlMapBreaks.NestEdges]);
			}

			#region IMergeOptionsBreaks Members

			public int CalculationAlignment { get; set; }

			public bool OnePagePerQuestionInEdge { get; set; }

			public bool OnePagePerResponseInEdge { get; set; }

			public bool GroupSuperposableQuestionInRows { get; set; }

			public bool BreakAccordingToPageLayout { get; set; }

			public bool CopyTotalRowsInBreaks { get; set; }

			public bool CopyTotalColumnInBreaks { get; set; }

			public bool RunBrokenTabsIndependently { get; set; }

			public bool OnePageForEveryThing { get; set; }

			public bool OverrideSubPopulations { get; set; }

			public bool NestEdges { get; set; }

			/// <summary>
			/// Writes the base flags under the Row and Column names, then the attributes that only
			/// Breaks has, including BreakOnLayout, into one self-closing Breaks element.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapBreaks.Breaks);
                builder.Append(ToXmlAttributes(XmlMapBreaks.Row, XmlMapBreaks.Column));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.CalculationAlign, CalculationAlignment));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.Edge, OnePagePerQuestionInEdge));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.EdgeResponse, OnePagePerResponseInEdge));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.OnLayout, BreakAccordingToPageLayout));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.CopyTotalRow, CopyTotalRowsInBreaks));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.CopyTotalColumn, CopyTotalColumnInBreaks));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.IndependentTables, RunBrokenTabsIndependently));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.GroupSuperposableQuestion, GroupSuperposableQuestionInRows));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.OnePageForEverything, OnePageForEveryThing));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.OverwriteSubPopulation, OverrideSubPopulations));
                builder.Append(Converter.GetXmlAttribute(XmlMapBreaks.NestEdges, NestEdges));
                builder.Append("/>");
                return builder.ToString();
			}

            /// <summary>
            /// The initializer copies the fields that only Breaks has, and Clone(clone) then copies
            /// the four base flags. Both steps are needed for a full copy.
            /// </summary>
            public IMergeOptionsBreaks Clone()
			{
				var clone = new MergeOptionsBreaks
				       	{
				       		BreakAccordingToPageLayout = BreakAccordingToPageLayout,
				       		CopyTotalColumnInBreaks = CopyTotalColumnInBreaks,
				       		CopyTotalRowsInBreaks = CopyTotalRowsInBreaks,
				       		GroupSuperposableQuestionInRows = GroupSuperposableQuestionInRows,
				       		OnePageForEveryThing = OnePageForEveryThing,
				       		OnePagePerQuestionInEdge = OnePagePerQuestionInEdge,
				       		OnePagePerResponseInEdge = OnePagePerResponseInEdge,
				       		RunBrokenTabsIndependently = RunBrokenTabsIndependently,
				       		OverrideSubPopulations = OverrideSubPopulations,
				       		CalculationAlignment = CalculationAlignment,
				       		NestEdges = NestEdges
				       	};
				Clone(clone);
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsCaptions

		#region Nested type: MergeOptionsCaptions

		[Serializable]
		private partial class MergeOptionsCaptions : IMergeOptionsCaptions
		{
			/// <summary>
			/// Starting value shared by the three question caption type settings. It is passed to
			/// the engine through Convert.ToInt16.
			/// </summary>
			private const int QuestionCaptionTypeDefault = -1;

			/// <summary>
			/// Defaults show question captions on every axis and response captions in rows, and
			/// superpose responses. The order-letter, empty-row, empty-column and own-row flags
			/// start false.
			/// </summary>
			public MergeOptionsCaptions()
			{
				SuperposeResponses = true;
				ShowColumnOrderLetterInTotal = false;
				ShowColumnOrderLetterInEdgeTotal = false;
				ShowColumnOrderLetterForSig = false;
				ShowRowOrderLetterForSig = false;
				ShowResponseCaptionsInRow = true;
				ShowQuestionCaptionsInEdge = true;
				ShowQuestionCaptionsInColumn = true;
				ShowQuestionCaptionsInRow = true;
				EmptyColumnPerEdge = false;
				EmptyRowPerResponse = false;
				EmptyRowPerQuestion = false;
				EdgeCaptionsInTheirOwnColumn = false;
				QuestionCaptionsInTheirOwnRow = false;
				ShowCalculationCaptions = false;
				QuestionCaptionSuperpositionType = QuestionCaptionTypeDefault;
				QuestionCaptionTitleType = QuestionCaptionTypeDefault;
				QuestionCaptionTabType = QuestionCaptionTypeDefault;
			}

			/// <summary>
			/// Each attribute is read through GetXmlValue with the constructor default as its
			/// starting value. Several attribute names from XmlMapCaptions differ from the property
			/// names, for example IsEmptyRow for QuestionCaptionsInTheirOwnRow and EmptyColPerEdge
			/// for EdgeCaptionsInTheirOwnColumn.
			/// </summary>
			public MergeOptionsCaptions(XmlNode node) : this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				QuestionCaptionTabType = Converter.GetXmlValue(QuestionCaptionTabType, nodeAttributes[XmlMapCaptions.TabType]);
				QuestionCaptionTitleType = Converter.GetXmlValue(QuestionCaptionTitleType, nodeAttributes[XmlMapCaptions.TitleType]);
				QuestionCaptionSuperpositionType = Converter.GetXmlValue(QuestionCaptionSuperpositionType, nodeAttributes[XmlMapCaptions.SuperpositionType]);
				ShowCalculationCaptions = Converter.GetXmlValue(ShowCalculationCaptions, nodeAttributes[XmlMapCaptions.Calculation]);
				ShowQuestionCaptionsInRow = Converter.GetXmlValue(ShowQuestionCaptionsInRow, nodeAttributes[XmlMapCaptions.QuestionRow]);
				ShowQuestionCaptionsInColumn = Converter.GetXmlValue(ShowQuestionCaptionsInColumn, nodeAttributes[XmlMapCaptions.QuestionColumn]);
				ShowQuestionCaptionsInEdge = Converter.GetXmlValue(ShowQuestionCaptionsInEdge, nodeAttributes[XmlMapCaptions.QuestionEdge]);
				ShowResponseCaptionsInRow = Converter.GetXmlValue(ShowResponseCaptionsInRow, nodeAttributes[XmlMapCaptions.ResponseRow]);
				QuestionCaptionsInTheirOwnRow = Converter.GetXmlValue(QuestionCaptionsInTheirOwnRow, nodeAttributes[XmlMapCaptions.QuestionInTheirOwnRow]);
				EmptyRowPerQuestion = Converter.GetXmlValue(EmptyRowPerQuestion, nodeAttributes[XmlMapCaptions.EmptyRowAfterQuestion]);
				EmptyRowPerResponse = Converter.GetXmlValue(EmptyRowPerResponse, nodeAttributes[XmlMapCaptions.EmptyRowAfterResponse]);
				ShowColumnOrderLetterForSig = Converter.GetXmlValue(ShowColumnOrderLetterForSig, nodeAttributes[XmlMapCaptions.ColumnLetterForSig]);
				ShowRowOrderLetterForSig = Converter.GetXmlValue(ShowRowOrderLetterForSig, nodeAttributes[XmlMapCaptions.RowLetterForSig]);
				ShowColumnOrderLetterInEdgeTotal = Converter.GetXmlValue(ShowColumnOrderLetterInEdgeTotal, nodeAttributes[XmlMapCaptions.ColumnLetterForEdge]);
				ShowColumnOrderLetterInTotal = Converter.GetXmlValue(ShowColumnOrderLetterInTotal, nodeAttributes[XmlMapCaptions.ColumnLetterForTotal]);
				SuperposeResponses = Converter.GetXmlValue(SuperposeResponses, nodeAttributes[XmlMapCaptions.Superpose]);
				EdgeCaptionsInTheirOwnColumn = Converter.GetXmlValue(EdgeCaptionsInTheirOwnColumn, nodeAttributes[XmlMapCaptions.EdgeInTheirOwnCol]);
				EmptyColumnPerEdge = Converter.GetXmlValue(EmptyColumnPerEdge, nodeAttributes[XmlMapCaptions.EmptyColAfterEdge]);
			}

			#region IMergeOptionsCaptions Members

			public int QuestionCaptionTabType { get; set; }

			public int QuestionCaptionTitleType { get; set; }

			public int QuestionCaptionSuperpositionType { get; set; }

			public bool ShowCalculationCaptions { get; set; }

			public bool QuestionCaptionsInTheirOwnRow { get; set; }

			public bool EdgeCaptionsInTheirOwnColumn { get; set; }

			public bool EmptyRowPerQuestion { get; set; }

			public bool EmptyRowPerResponse { get; set; }

			public bool EmptyColumnPerEdge { get; set; }

			public bool ShowQuestionCaptionsInRow { get; set; }

			public bool ShowQuestionCaptionsInColumn { get; set; }

			public bool ShowQuestionCaptionsInEdge { get; set; }

			public bool ShowResponseCaptionsInRow { get; set; }

			public bool ShowColumnOrderLetterForSig { get; set; }

			public bool ShowRowOrderLetterForSig { get; set; }

			public bool ShowColumnOrderLetterInEdgeTotal { get; set; }

			public bool ShowColumnOrderLetterInTotal { get; set; }

			public bool SuperposeResponses { get; set; }

			/// <summary>
			/// Writes every caption setting, default or not, as attributes of one ShowCaption
			/// element. It uses the same names the node constructor reads, so output round-trips.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapCaptions.Captions);
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.TabType, QuestionCaptionTabType));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.TitleType, QuestionCaptionTitleType));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.SuperpositionType, QuestionCaptionSuperpositionType));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.Calculation, ShowCalculationCaptions));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.QuestionRow, ShowQuestionCaptionsInRow));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.QuestionColumn, ShowQuestionCaptionsInColumn));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.QuestionEdge, ShowQuestionCaptionsInEdge));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.ResponseRow, ShowResponseCaptionsInRow));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.QuestionInTheirOwnRow, QuestionCaptionsInTheirOwnRow));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.EmptyRowAfterQuestion, EmptyRowPerQuestion));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.EmptyRowAfterResponse, EmptyRowPerResponse));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.ColumnLetterForSig, ShowColumnOrderLetterForSig));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.RowLetterForSig, ShowRowOrderLetterForSig));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.ColumnLetterForEdge, ShowColumnOrderLetterInEdgeTotal));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.ColumnLetterForTotal, ShowColumnOrderLetterInTotal));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.Superpose, SuperposeResponses));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.EdgeInTheirOwnCol, EdgeCaptionsInTheirOwnColumn));
                builder.Append(Converter.GetXmlAttribute(XmlMapCaptions.EmptyColAfterEdge, EmptyColumnPerEdge));
                builder.Append("/>");
                return builder.ToString();
			}

			/// <summary>
			/// All eighteen members are value types, so this member-by-member copy is a full,
			/// independent copy.
			/// </summary>
			public IMergeOptionsCaptions Clone()
			{
				var clone = new MergeOptionsCaptions
				       	{
				       		EdgeCaptionsInTheirOwnColumn = EdgeCaptionsInTheirOwnColumn,
				       		EmptyColumnPerEdge = EmptyColumnPerEdge,
				       		EmptyRowPerQuestion = EmptyRowPerQuestion,
				       		EmptyRowPerResponse = EmptyRowPerResponse,
				       		QuestionCaptionSuperpositionType = QuestionCaptionSuperpositionType,
				       		QuestionCaptionTabType = QuestionCaptionTabType,
				       		QuestionCaptionTitleType = QuestionCaptionTitleType,
				       		QuestionCaptionsInTheirOwnRow = QuestionCaptionsInTheirOwnRow,
				       		ShowCalculationCaptions = ShowCalculationCaptions,
				       		ShowColumnOrderLetterForSig = ShowColumnOrderLetterForSig,
				       		ShowRowOrderLetterForSig = ShowRowOrderLetterForSig,
				       		ShowColumnOrderLetterInEdgeTotal = ShowColumnOrderLetterInEdgeTotal,
				       		ShowColumnOrderLetterInTotal = ShowColumnOrderLetterInTotal,
				       		ShowQuestionCaptionsInColumn = ShowQuestionCaptionsInColumn,
				       		ShowQuestionCaptionsInEdge = ShowQuestionCaptionsInEdge,
				       		ShowQuestionCaptionsInRow = ShowQuestionCaptionsInRow,
				       		ShowResponseCaptionsInRow = ShowResponseCaptionsInRow,
				       		SuperposeResponses = SuperposeResponses
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsExport

		#region Nested type: MergeOptionsExport

		[Serializable]
		private partial class MergeOptionsExport : IMergeOptionsExport
		{
			/// <summary>
			/// The defaults are exactly the state IsDefault accepts: dynamic images, one tab per
			/// sheet, no summary page, not a single document, empty numeral strings, and a header
			/// and footer with no text and height 0.
			/// </summary>
			public MergeOptionsExport()
			{
				SummaryFooter = GetHeader(XmlFooter);
				SummaryHeader = GetHeader(XmlHeader);
				IsOneTabPerSheet = true;
				SummaryNumeralPage = string.Empty;
				SummaryNumeralResult = string.Empty;
				IsSingleDocument = false;
				IsSummaryPage = false;
				ImageType = eMergeOptionsExportImage.Dynamic;
			}

			/// <summary>
			/// A node with any name other than Export is ignored, and the defaults from the
			/// parameterless constructor stay.
			/// </summary>
			public MergeOptionsExport(XmlNode node) : this()
			{
				if (node.Name != XmlExport) return;

				XmlAttributeCollection nodeAttributes = node.Attributes;
				// ImageType is stored as its integer value. It goes through an int for GetXmlValue
				// and is cast back to the enum, with no check that the number is a defined member.
				ImageType = (eMergeOptionsExportImage) Converter.GetXmlValue((int) ImageType, nodeAttributes[XmlMapExport.ImageType]);
				IsSummaryPage = Converter.GetXmlValue(IsSummaryPage, nodeAttributes[XmlMapExport.AddSummaryPage]);
				IsSingleDocument = Converter.GetXmlValue(IsSingleDocument, nodeAttributes[XmlMapExport.SingleFile]);
				IsOneTabPerSheet = Converter.GetXmlValue(IsOneTabPerSheet, nodeAttributes[XmlMapExport.OneTabPerSheet]);
				SummaryNumeralResult = Converter.GetXmlValue(SummaryNumeralResult, nodeAttributes[XmlMapExport.NumeralResult]);
				SummaryNumeralPage = Converter.GetXmlValue(SummaryNumeralPage, nodeAttributes[XmlMapExport.NumeralPage]);

				// Header and Footer children replace the default summary header and footer. Each
				// keeps the tag name it was read from, so it writes back under the same element.
				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					XmlNode child = node.ChildNodes[i];
					switch (child.Name)
					{
						case XmlHeader:
							SummaryHeader = new MergeOptionsHeader(child);
							break;
						case XmlFooter:
							SummaryFooter = new MergeOptionsHeader(child);
							break;
					}
				}
			}

			#region IMergeOptionsExport Members

			public eMergeOptionsExportImage ImageType { get; set; }

			public bool IsSummaryPage { get; set; }

			public bool IsSingleDocument { get; set; }

			public string SummaryNumeralResult { get; set; }

			public string SummaryNumeralPage { get; set; }

			public bool IsOneTabPerSheet { get; set; }

			public IMergeOptionsHeader SummaryHeader { get; set; }

			public IMergeOptionsHeader SummaryFooter { get; set; }

			/// <summary>
			/// Returns true only when every setting matches the parameterless constructor. Header
			/// and footer are checked through their own IsDefault, so any text or a non-zero height
			/// in either makes the export non-default.
			/// </summary>
			public bool IsDefault()
			{
				if (ImageType != eMergeOptionsExportImage.Dynamic) return false;
				if (IsSummaryPage) return false;
				if (SummaryNumeralResult != string.Empty) return false;
				if (SummaryNumeralPage != string.Empty) return false;
				if (IsSingleDocument) return false;
				if (!IsOneTabPerSheet) return false;
				if (!SummaryHeader.IsDefault()) return false;
				return SummaryFooter.IsDefault();
			}

			/// <summary>
			/// Writes the literal Export tag, which equals XmlMapExport.Export and XmlExport, so
			/// the node constructor's name check accepts this output.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<Export");
                builder.Append(Converter.GetXmlAttribute(XmlMapExport.ImageType, (int)ImageType));
                builder.Append(Converter.GetXmlAttribute(XmlMapExport.AddSummaryPage, IsSummaryPage));
                builder.Append(Converter.GetXmlAttribute(XmlMapExport.SingleFile, IsSingleDocument));
                builder.Append(Converter.GetXmlAttribute(XmlMapExport.OneTabPerSheet, IsOneTabPerSheet));
                builder.Append(Converter.GetXmlAttribute(XmlMapExport.NumeralResult, SummaryNumeralResult));
                builder.Append(Converter.GetXmlAttribute(XmlMapExport.NumeralPage, SummaryNumeralPage));
                builder.Append(">");
                builder.Append(SummaryHeader.ToXml());
                builder.Append(SummaryFooter.ToXml());
                builder.Append("</Export>");
                return builder.ToString();
			}

			/// <summary>
			/// Header and footer are cloned, not shared, because they are mutable objects that
			/// callers edit in place.
			/// </summary>
			public IMergeOptionsExport Clone()
			{
				var clone = new MergeOptionsExport
				       	{
				       		SummaryNumeralResult = SummaryNumeralResult,
				       		SummaryNumeralPage = SummaryNumeralPage,
				       		ImageType = ImageType,
				       		IsSummaryPage = IsSummaryPage,
				       		IsSingleDocument = IsSingleDocument,
				       		IsOneTabPerSheet = IsOneTabPerSheet,
				       		SummaryHeader = SummaryHeader.Clone(),
				       		SummaryFooter = SummaryFooter.Clone()
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsHeaders

		#region Nested type: MergeOptionsHeaders

		[Serializable]
		private partial class MergeOptionsHeaders : IMergeOptionsHeaders
		{
			/// <summary>
			/// Page header and footer are built with GetHeader under their tag names, then given
			/// heights 55 and 30. These differ from MergeOptionsHeader's own default of 0, so these
			/// page headers are never at the IsDefault state.
			/// </summary>
			public MergeOptionsHeaders()
			{
				Footers = MergeOptionsFactory.GetHeader(XmlFooter);
				Headers = MergeOptionsFactory.GetHeader(XmlHeader);
				TopLeft = string.Empty;
				Footnote = string.Empty;
				Headers.Left = string.Empty;
				Headers.Right = string.Empty;
				Headers.Height = 55;
				Footers.Left = string.Empty;
				Footers.Right = string.Empty;
				Footers.Height = 30;
			}

			public MergeOptionsHeaders(XmlNode node) : this()
			{
				// Children are matched by name in any order. A repeated child replaces the earlier
				// one, and a missing one keeps the constructor default.
				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					XmlNode child = node.ChildNodes[i];
					switch (child.Name)
					{
						case XmlHeader:
							Headers = new MergeOptionsHeader(child);
							break;
						case XmlFooter:
							Footers = new MergeOptionsHeader(child);
							break;
						case XmlMapHeaders.TopLeftCell:
							// HTML line breaks in the stored text become newlines. <br>, <br/>,
							// <br /> and <BR> all match, so "A<br/>B" is held as "A\nB".
							// ToAVSMergeOptions later turns each line into a paragraph.
							string text = child.InnerText;
							var htmlRegex = new Regex("<br\\s*/?>", RegexOptions.IgnoreCase);
							TopLeft = htmlRegex.Replace(text, "\n");
							break;
						case XmlMapHeaders.Footnote:
							Footnote = child.InnerText;
							break;
					}
				}
			}

			#region MergeOptionsHeaders Members

			public string TopLeft { get; set; }

			public string Footnote { get; set; }

			public IMergeOptionsHeader Headers { get; set; }

			public IMergeOptionsHeader Footers { get; set; }

			/// <summary>
			/// Headers and footers write themselves. TopLeft and Footnote are passed through
			/// RequestCleaner.Clean and then HTML-encoded into element text, so on reload InnerText
			/// returns the cleaned text rather than the original.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();

                builder.Append("<" + XmlMapHeaders.Headers + ">");
                builder.Append(Headers.ToXml());
                builder.Append(Footers.ToXml());
                builder.Append("<" + XmlMapHeaders.TopLeftCell + ">");
                builder.Append(Converter.HTMLEncode(RequestCleaner.Clean(TopLeft)));
                builder.Append("</" + XmlMapHeaders.TopLeftCell + ">");
                builder.Append("<" + XmlMapHeaders.Footnote + ">");
                builder.Append(Converter.HTMLEncode(RequestCleaner.Clean(Footnote)));
                builder.Append("</" + XmlMapHeaders.Footnote + ">");
                builder.Append("</" + XmlMapHeaders.Headers + ">");
                return builder.ToString();
			}

			/// <summary>
			/// Header and footer are cloned so the copy can be edited without changing this
			/// instance. The two strings are immutable and shared.
			/// </summary>
			public IMergeOptionsHeaders Clone()
			{
				var clone = new MergeOptionsHeaders
				       	{
				       		TopLeft = TopLeft,
				       		Footnote = Footnote,
				       		Headers = Headers.Clone(),
				       		Footers = Footers.Clone()
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsHeader

		[Serializable]
		private partial class MergeOptionsHeader : IMergeOptionsHeader
		{
			/// <summary>
			/// Defaults to Header, and every public constructor replaces it. It becomes the element
			/// name in ToXml.
			/// </summary>
			private readonly string _tagName = XmlHeader;

			/// <summary>
			/// Private so that every instance gets a tag name, either given directly or taken from
			/// a node. This sets the empty state that IsDefault recognises.
			/// </summary>
			private MergeOptionsHeader()
			{
				Height = 0;
				Right = string.Empty;
				Center = string.Empty;
				Left = string.Empty;
			}

			public MergeOptionsHeader(string tagName) : this()
			{
				_tagName = tagName;
			}

			/// <summary>
			/// The element's own name becomes the tag, so a Footer node yields a footer. In Left,
			/// Center and Right, each literal four-character sequence backslash, r, backslash, n is
			/// turned into &lt;br&gt;; for example, the typed text A\r\nB becomes A&lt;br&gt;B.
			/// </summary>
			public MergeOptionsHeader(XmlNode node) : this()
			{
				_tagName = node.Name;
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Height = Converter.GetXmlValue(Height, nodeAttributes["Height"]);
				Right = Converter.GetXmlValue(Right, nodeAttributes["Right"]);
				Right = Right.Replace("\\r\\n", "<br>");
				Center = Converter.GetXmlValue(Center, nodeAttributes["Center"]);
				Center = Center.Replace("\\r\\n", "<br>");
				Left = Converter.GetXmlValue(Left, nodeAttributes["Left"]);
				Left = Left.Replace("\\r\\n", "<br>");
			}

			/// <summary>
			/// Chains through the tag-name constructor, so Height stays 0 and only the three texts
			/// are given.
			/// </summary>
			public MergeOptionsHeader(string tagName, string left, string center, string right) : this(tagName)
			{
				Left = left;
				Center = center;
				Right = right;
			}

			#region MergeOptionsHeader Members

			public string Left { get; set; }

			public string Center { get; set; }

			public string Right { get; set; }

			public int Height { get; set; }

			/// <summary>
			/// True only when all three texts are empty and Height is 0, which is the state of the
			/// private constructor.
			/// </summary>
			public bool IsDefault()
			{
				if (Left != string.Empty) return false;
				if (Center != string.Empty) return false;
				if (Right != string.Empty) return false;
				return Height == 0;
			}

			/// <summary>
			/// Always writes all four attributes. &lt;br&gt; tags produced on load are written back
			/// as they are and are not turned back into the escaped form.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + _tagName);
                builder.Append(Converter.GetXmlAttribute("Height", Height));
                builder.Append(Converter.GetXmlAttribute("Left", Left));
                builder.Append(Converter.GetXmlAttribute("Center", Center));
                builder.Append(Converter.GetXmlAttribute("Right", Right));
                builder.Append("/>");
                return builder.ToString();
			}

			public IMergeOptionsHeader Clone()
			{
				var clone = new MergeOptionsHeader(_tagName)
				       	{
				       		Height = Height,
				       		Center = Center,
				       		Left = Left,
				       		Right = Right
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsNumberFormattings

		#region Nested type: MergeOptionsNumberFormattings

		[Serializable]
		private partial class MergeOptionsNumberFormattings : IMergeOptionsNumberFormattings
		{
			/// <summary>
			/// Codes stored in each CellFormat's Code attribute. They also equal the indexes 0, 1
			/// and 2 that ToAVSMergeOptions uses for Count, Percentage and Other.
			/// </summary>
			private const int CodeCount = 0;
			private const int CodePercentage = 1;
			private const int CodeOther = 2;

			/// <summary>
			/// Percentage shows one decimal and a percent sign, Other shows one decimal, and Count
			/// keeps the MergeOptionsNumberFormatting default of zero digits. Alignment starts at
			/// 2.
			/// </summary>
			public MergeOptionsNumberFormattings()
			{
				Alignment = 2;
				Other = new MergeOptionsNumberFormatting(CodeOther);
				Percentage = new MergeOptionsNumberFormatting(CodePercentage);
				Count = new MergeOptionsNumberFormatting(CodeCount);
				Percentage.Digits = 1;
				Percentage.ShowPercentageSign = true;
				Other.Digits = 1;
			}

			/// <summary>
			/// Only CellFormat children with a Code attribute are used. The code chooses which of
			/// the three slots to replace, an unknown code is skipped, and a repeated code replaces
			/// the earlier one. A slot with no matching child keeps its constructor default.
			/// </summary>
			public MergeOptionsNumberFormattings(XmlNode node) : this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Alignment = Converter.GetXmlValue(Alignment, nodeAttributes[XmlMapNumberFormattings.NumberAlign]);
				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					XmlNode child = node.ChildNodes[i];
					if (child.Name != XmlMapNumberFormattings.NumberFormatting) continue;
					if (child.Attributes[XmlMapNumberFormattings.Code] == null) continue;
					int code = Converter.ToInt(child.Attributes[XmlMapNumberFormattings.Code].Value);
					switch (code)
					{
						case CodeCount:
							Count = new MergeOptionsNumberFormatting(child);
							break;
						case CodePercentage:
							Percentage = new MergeOptionsNumberFormatting(child);
							break;
						case CodeOther:
							Other = new MergeOptionsNumberFormatting(child);
							break;
					}
				}
			}

			#region IMergeOptionsNumberFormattings Members

			public IMergeOptionsNumberFormatting Count { get; set; }

			public IMergeOptionsNumberFormatting Percentage { get; set; }

			public IMergeOptionsNumberFormatting Other { get; set; }

			public int Alignment { get; set; }

			/// <summary>
			/// Writes the alignment as an attribute and the three formats as child CellFormat
			/// elements, in the order Count, Percentage, Other. The order does not matter on reload
			/// because each child carries its code.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapNumberFormattings.NumberFormattings);
                builder.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.NumberAlign, Alignment));
                builder.Append(">");
                builder.Append(Count.ToXml());
                builder.Append(Percentage.ToXml());
                builder.Append(Other.ToXml());
                builder.Append("</" + XmlMapNumberFormattings.NumberFormattings + ">");
                return builder.ToString();
			}

			/// <summary>
			/// Each slot is cloned, so the copy's formats can be changed on their own.
			/// </summary>
			public IMergeOptionsNumberFormattings Clone()
			{
				var clone = new MergeOptionsNumberFormattings
				       	{
				       		Count = Count.Clone(),
				       		Other = Other.Clone(),
				       		Percentage = Percentage.Clone(),
				       		Alignment = Alignment
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsNumberFormatting

		[Serializable]
		private partial class MergeOptionsNumberFormatting : IMergeOptionsNumberFormatting
		{
			/// <summary>
			/// Records which slot this format belongs to. It is written as the Code attribute so
			/// the parent can sort formats back into slots on reload.
			/// </summary>
			private readonly int _code;

			/// <summary>
			/// Sets the neutral format: no digits, no percent sign, no parentheses, and both
			/// replacements off with empty replacement text and a threshold of 0.
			/// </summary>
			private MergeOptionsNumberFormatting()
			{
				ReplaceSmallBy = string.Empty;
				ReplaceSmallThreshold = 0;
				EnableSmallReplacement = false;
				ReplaceZeroBy = string.Empty;
				EnableZeroReplacement = false;
				WrapTextWithParenthesis = false;
				ShowPercentageSign = false;
				Digits = 0;
			}

			public MergeOptionsNumberFormatting(int code) : this()
			{
				_code = code;
			}

			/// <summary>
			/// The code is read from the node too, so a format built this way carries whatever code
			/// the node states, even if the parent placed it in a different slot.
			/// </summary>
			public MergeOptionsNumberFormatting(XmlNode node) : this()
			{
				XmlAttributeCollection attributes = node.Attributes;
				_code = Converter.GetXmlValue(_code, attributes[XmlMapNumberFormattings.Code]);
				Digits = Converter.GetXmlValue(Digits, attributes[XmlMapNumberFormattings.Digits]);
				WrapTextWithParenthesis = Converter.GetXmlValue(WrapTextWithParenthesis, attributes[XmlMapNumberFormattings.Parenthesis]);
				ShowPercentageSign = Converter.GetXmlValue(ShowPercentageSign, attributes[XmlMapNumberFormattings.Percentage]);
				EnableZeroReplacement = Converter.GetXmlValue(EnableZeroReplacement, attributes[XmlMapNumberFormattings.EnableZeroReplacement]);
				ReplaceZeroBy= Converter.GetXmlValue(ReplaceZeroBy, attributes[XmlMapNumberFormattings.ReplaceZeroBy]);
				EnableSmallReplacement= Converter.GetXmlValue(EnableSmallReplacement, attributes[XmlMapNumberFormattings.EnableSmallReplacement]);
				ReplaceSmallBy = Converter.GetXmlValue(ReplaceSmallBy,attributes[XmlMapNumberFormattings.ReplaceSmallBy]);
				// Any exception while reading the threshold is caught and dropped.
				// ReplaceSmallThreshold stays 0 and the other settings already read are kept.
				try
				{
					ReplaceSmallThreshold = Converter.GetXmlValue(ReplaceSmallThreshold, attributes[XmlMapNumberFormattings.ReplaceSmallThreshold]);
				}
				catch
				{
				}
			}

			#region IMergeOptionsNumberFormatting Members

			public int Digits { get; set; }

			public bool ShowPercentageSign { get; set; }

			public bool WrapTextWithParenthesis { get; set; }

			public bool EnableZeroReplacement { get; set; }

			public string ReplaceZeroBy { 
				
				get; 
				set; }

			public bool EnableSmallReplacement { get; set; }

			public int ReplaceSmallThreshold { get; set; }

			public string ReplaceSmallBy { get; set; }

			public string Format(object value)
			{
				if (value == null) return string.Empty;
				if (!MathUsefull.IsNumber(value)) return value.ToString();
				var number = Converter.ToDouble(value.ToString());

				// Small replacement is tested first, using <=. With the default threshold of 0, a
				// zero or any negative value gets ReplaceSmallBy, and zero replacement is never
				// reached while small replacement is on.
				if ( EnableSmallReplacement && number <= ReplaceSmallThreshold) 
				{
					return ReplaceSmallBy;
				}
				else if (EnableZeroReplacement && number == 0)
				{
					return ReplaceZeroBy;
				}

				// Math.Round rounds halves to even by default, so with Digits 1 the value 2.25
				// becomes 2.2. A Digits value outside 0 to 15 makes Math.Round throw
				// ArgumentOutOfRangeException.
				number = Math.Round(number, Digits);

				// The invariant culture always gives a dot as the decimal separator, whatever the
				// user's language. This differs from ToAVSMergeOptions, which passes the user's
				// separators to the engine.
				var result = number.ToString(CultureInfo.InvariantCulture);
				// The percent sign is added before the parentheses. For example, Digits 1 with
				// both flags on turns 12.34 into "(12.3%)".
				if (ShowPercentageSign)
				{
					result = string.Format("{0}%", result);
				}
				if (WrapTextWithParenthesis)
				{
					result = string.Format("({0})", result);
				}
				return result;
			}

		    /// <summary>
		    /// Copies the same eight settings into a new NumberFormatting. _code is not part of the
		    /// result.
		    /// </summary>
		    public INumberFormatting ToNumberFormatting()
		    {
		        var numberFormatting = new NumberFormatting();
                numberFormatting.Digits = Digits;
                numberFormatting.EnableSmallReplacement = EnableSmallReplacement;
                numberFormatting.EnableZeroReplacement = EnableZeroReplacement;
                numberFormatting.Parenthesis = WrapTextWithParenthesis;
                numberFormatting.PercentageSign = ShowPercentageSign;
                numberFormatting.ReplaceSmallBy = ReplaceSmallBy;
                numberFormatting.ReplaceZeroBy = ReplaceZeroBy;
                numberFormatting.SmallThreshold = ReplaceSmallThreshold;
                return numberFormatting;
		    }

		    /// <summary>
		    /// Attribute names are short forms from XmlMapNumberFormattings, such as Blank0 for the
		    /// zero switch and SmallThr for the threshold. They must match the names the node
		    /// constructor reads.
		    /// </summary>
		    public string ToXml()
			{
				var sb = new StringBuilder();
                sb.Append("<" + XmlMapNumberFormattings.NumberFormatting);
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.Code, _code));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.Digits, Digits));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.Parenthesis, WrapTextWithParenthesis));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.Percentage, ShowPercentageSign));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.EnableZeroReplacement, EnableZeroReplacement));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.ReplaceZeroBy, ReplaceZeroBy));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.EnableSmallReplacement, EnableSmallReplacement));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.ReplaceSmallBy, ReplaceSmallBy));
                sb.Append(Converter.GetXmlAttribute(XmlMapNumberFormattings.ReplaceSmallThreshold, ReplaceSmallThreshold));
                sb.Append("/>");
				return sb.ToString();
			}

			/// <summary>
			/// Passing _code to the constructor keeps the slot of the copy the same as this one.
			/// </summary>
			public IMergeOptionsNumberFormatting Clone()
			{
				var clone = new MergeOptionsNumberFormatting(_code)
				       	{
				       		EnableSmallReplacement = EnableSmallReplacement,
				       		EnableZeroReplacement = EnableZeroReplacement,
				       		ShowPercentageSign = ShowPercentageSign,
				       		WrapTextWithParenthesis = WrapTextWithParenthesis,
				       		Digits = Digits,
				       		ReplaceSmallThreshold = ReplaceSmallThreshold,
				       		ReplaceSmallBy = ReplaceSmallBy,
				       		ReplaceZeroBy = ReplaceZeroBy
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsRawData

		#region Nested type: MergeOptionsRawData

        /// <summary>
        /// Settings for raw-data output: the separator between several responses, the DisplayValue
        /// choice, replacement texts for the DK and NA cases of numeric and date-time answers, and
        /// the date-time format.
        /// </summary>
        private class MergeOptionsRawData : IMergeOptionsRawData
        {
            /// <summary>
            /// A standard .NET custom format with a four-digit year, month and day, then 24-hour
            /// time with seconds. ToJSON also uses it as the value to leave out.
            /// </summary>
            private const string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

            /// <summary>
            /// These defaults are exactly the values ToJSON compares against, so a fresh instance
            /// produces no JSON.
            /// </summary>
            public MergeOptionsRawData()
			{
				ResponsesSeparator = ";";
				DisplayValue = eRawDataDisplayValue.Caption;
                ReplaceNumericDKBy = string.Empty;
				ReplaceNumericNABy = string.Empty;
                ReplaceDateTimeDKBy = string.Empty;
                ReplaceDateTimeNABy = string.Empty;
                DateTimeFormat = DefaultDateTimeFormat;
			}

			/// <summary>
			/// Every attribute is optional; a missing one keeps the constructor default.
			/// DisplayValue is stored as an int and cast back to the enum without range checking.
			/// </summary>
			public MergeOptionsRawData(XmlNode node):this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				ResponsesSeparator = Converter.GetXmlValue(ResponsesSeparator, nodeAttributes[XmlMapRawData.ResponsesSeparator]);
				DisplayValue = (eRawDataDisplayValue) Converter.GetXmlValue((int) DisplayValue, nodeAttributes[XmlMapRawData.DisplayValue]);
				ReplaceNumericDKBy = Converter.GetXmlValue(ReplaceNumericDKBy, nodeAttributes[XmlMapRawData.ReplaceNumericDKBy]);
				ReplaceNumericNABy = Converter.GetXmlValue(ReplaceNumericNABy, nodeAttributes[XmlMapRawData.ReplaceNumericNABy]);
                ReplaceDateTimeDKBy = Converter.GetXmlValue(ReplaceDateTimeDKBy, nodeAttributes[XmlMapRawData.ReplaceDateTimeDKBy]);
                ReplaceDateTimeNABy = Converter.GetXmlValue(ReplaceDateTimeNABy, nodeAttributes[XmlMapRawData.ReplaceDateTimeNABy]);
                DateTimeFormat = Converter.GetXmlValue(DateTimeFormat, nodeAttributes[XmlMapRawData.DateTimeFormat]);
			}

			#region IMergeOptionsRawData Members

			/// <summary>
			/// Writes all seven settings as attributes, using the same names the node constructor
			/// reads.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapRawData.RawData);
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.ResponsesSeparator, ResponsesSeparator));
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.DisplayValue, (int)DisplayValue));
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.ReplaceNumericDKBy, ReplaceNumericDKBy));
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.ReplaceNumericNABy, ReplaceNumericNABy));
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.ReplaceDateTimeDKBy, ReplaceDateTimeDKBy));
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.ReplaceDateTimeNABy, ReplaceDateTimeNABy));
                builder.Append(Converter.GetXmlAttribute(XmlMapRawData.DateTimeFormat, DateTimeFormat));
                builder.Append("/>");
                return builder.ToString();
			}

		    /// <summary>
		    /// Built through the parameterless constructor, then every property is copied, so no
		    /// default survives in the copy.
		    /// </summary>
		    public IMergeOptionsRawData Clone()
            {
                IMergeOptionsRawData mergeOptionsRawData = new MergeOptionsRawData();
                mergeOptionsRawData.ResponsesSeparator = ResponsesSeparator;
                mergeOptionsRawData.DisplayValue = DisplayValue;
                mergeOptionsRawData.ReplaceNumericDKBy = ReplaceNumericDKBy;
                mergeOptionsRawData.ReplaceNumericNABy = ReplaceNumericNABy;
                mergeOptionsRawData.ReplaceDateTimeDKBy = ReplaceDateTimeDKBy;
                mergeOptionsRawData.ReplaceDateTimeNABy = ReplaceDateTimeNABy;
                mergeOptionsRawData.DateTimeFormat = DateTimeFormat;
                return mergeOptionsRawData;
			}

            public string ResponsesSeparator { get; set; }

            public eRawDataDisplayValue DisplayValue { get; set; }

            public string ReplaceNumericDKBy { get; set; }
			
            public string ReplaceNumericNABy { get; set; }
			
            public string ReplaceDateTimeDKBy { get; set; }
            
            public string ReplaceDateTimeNABy { get; set; }
            
            public string DateTimeFormat { get; set; }

			/// <summary>
			/// Writes only values that differ from the constructor defaults. When nothing differs,
			/// the builder reports empty and an empty string is returned, and MergeOptions then
			/// leaves out the rawData key.
			/// </summary>
			public string ToJSON()
			{
				var builder = new JSONBuilder();
				builder.OpenObject();
				builder.AppendIfDifferent("separator", ResponsesSeparator, ";");
                builder.AppendIfDifferent("displayValue", (int)DisplayValue, 0);
                builder.AppendIfDifferent("replaceNumericDKBy", ReplaceNumericDKBy, string.Empty);
				builder.AppendIfDifferent("replaceNumericNABy", ReplaceNumericNABy, string.Empty);
                builder.AppendIfDifferent("replaceDateTimeDKBy", ReplaceDateTimeDKBy, string.Empty);
                builder.AppendIfDifferent("replaceDateTimeNABy", ReplaceDateTimeNABy, string.Empty);
                builder.AppendIfDifferent("dateTimeFormat", DateTimeFormat, DefaultDateTimeFormat);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

            #endregion
        }

        #endregion

		#endregion

        #region MergeOptionsSizes

		#region Nested type: MergeOptionsSizes

		[Serializable]
		private partial class MergeOptionsSizes : IMergeOptionsSizes
		{
			/// <summary>
			/// Title cells get larger bounds than the MergeOptionsSizeCell defaults: width 100 to
			/// 200 and height 40 to 120. Default cells keep width 55 to 110 and height 20 to 60.
			/// Columns share a width by default, rows do not share a height.
			/// </summary>
			public MergeOptionsSizes()
			{
				SameRowsHeight = false;
				SameColumnsWidth = true;
				TitleCells = new MergeOptionsSizeCell("TitleCellSize");
				DefaultCells = new MergeOptionsSizeCell("CellSize");
				Title = new MergeOptionsSizeTitle();
				Margins = new MergeOptionsSizeMargins();
				TitleCells.WidthMin = 100;
				TitleCells.WidthMax = 200;
				TitleCells.HeightMin = 40;
				TitleCells.HeightMax = 120;
			}

			#region IMergeOptionsSizes Members

			public IMergeOptionsSizeMargins Margins { get; set; }

			public IMergeOptionsSizeTitle Title { get; set; }

			public IMergeOptionsSizeCell DefaultCells { get; set; }

			public IMergeOptionsSizeCell TitleCells { get; set; }

			public bool SameColumnsWidth { get; set; }

			public bool SameRowsHeight { get; set; }

			/// <summary>
			/// Writes five sibling elements with no wrapper element. MergeOptions.LoadXml finds
			/// them as direct children of MergeOptions and assigns each part of Sizes separately,
			/// which is why this class has no XML constructor.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append(DefaultCells.ToXml());
                builder.Append(TitleCells.ToXml());
                builder.Append(GetProportionsXml());
                builder.Append(Margins.ToXml());
                builder.Append(Title.ToXml());
                return builder.ToString();
			}

			/// <summary>
			/// The two proportion flags have no object of their own. They are written here as a
			/// CellProportions element with Row and Column attributes and read back by
			/// MergeOptions.InitSizeProportions.
			/// </summary>
			private string GetProportionsXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapSizes.Proportions);
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.SameRowHeight, SameRowsHeight));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.SameColumnWidth, SameColumnsWidth));
                builder.Append("/>");
                return builder.ToString();
			}

			/// <summary>
			/// Margins, title and both cell sizes are cloned; the two flags are value copies.
			/// </summary>
			public IMergeOptionsSizes Clone()
			{
				var clone = new MergeOptionsSizes
				       	{
				       		DefaultCells = DefaultCells.Clone(),
				       		Margins = Margins.Clone(),
				       		Title = Title.Clone(),
				       		TitleCells = TitleCells.Clone(),
				       		SameColumnsWidth = SameColumnsWidth,
				       		SameRowsHeight = SameRowsHeight
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsSizeTitle

		[Serializable]
		private partial class MergeOptionsSizeTitle : IMergeOptionsSizeTitle
		{
			/// <summary>
			/// Defaults place a visible title at top 30 with alignment 0.
			/// </summary>
			public MergeOptionsSizeTitle()
			{
				Alignment = 0;
				LocationTop = 30;
				Visible = true;
			}

			/// <summary>
			/// Attributes Show, Top and Alignment are each optional; a missing one keeps the
			/// default above.
			/// </summary>
			public MergeOptionsSizeTitle(XmlNode node) : this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Visible = Converter.GetXmlValue(Visible, nodeAttributes[XmlMapSizes.TitleVisible]);
				LocationTop = Converter.GetXmlValue(LocationTop, nodeAttributes[XmlMapSizes.TitleTop]);
				Alignment = Converter.GetXmlValue(Alignment, nodeAttributes[XmlMapSizes.TitleAlignment]);
			}

			#region IMergeOptionsSizeTitle Members

			public bool Visible { get; set; }

			public int LocationTop { get; set; }

			public int Alignment { get; set; }

			/// <summary>
			/// Writes the three title settings under the same names the node constructor reads.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();

                builder.Append("<" + XmlMapSizes.Title);
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.TitleVisible, Visible));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.TitleTop, LocationTop));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.TitleAlignment, Alignment));
                builder.Append("/>");
                return builder.ToString();
			}

			public IMergeOptionsSizeTitle Clone()
			{
				var clone = new MergeOptionsSizeTitle
				       	{
				       		Visible = Visible,
				       		Alignment = Alignment,
				       		LocationTop = LocationTop
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsSizeMargins

		[Serializable]
		private partial class MergeOptionsSizeMargins : IMergeOptionsSizeMargins
		{
			/// <summary>
			/// All four margins default to 10.
			/// </summary>
			public MergeOptionsSizeMargins()
			{
				Bottom = 10;
				Top = 10;
				Left = 10;
				Right = 10;
			}

			/// <summary>
			/// Each margin is read on its own, so a node that gives only Left keeps 10 for the
			/// other three.
			/// </summary>
			public MergeOptionsSizeMargins(XmlNode node) : this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Right = Converter.GetXmlValue(Right, nodeAttributes[XmlMapSizes.MarginsRight]);
				Left = Converter.GetXmlValue(Left, nodeAttributes[XmlMapSizes.MarginsLeft]);
				Top = Converter.GetXmlValue(Top, nodeAttributes[XmlMapSizes.MarginsTop]);
				Bottom = Converter.GetXmlValue(Bottom, nodeAttributes[XmlMapSizes.MarginsBottom]);
			}

			#region IMergeOptionsSizeMargins Members

			public int Right { get; set; }

			public int Left { get; set; }

			public int Top { get; set; }

			public int Bottom { get; set; }

			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapSizes.Margins);
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.MarginsRight, Right));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.MarginsLeft, Left));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.MarginsTop, Top));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.MarginsBottom, Bottom));
                builder.Append("/>");
                return builder.ToString();
			}

			public IMergeOptionsSizeMargins Clone()
			{
				var clone = new MergeOptionsSizeMargins
				       	{
				       		Bottom = Bottom,
				       		Left = Left,
				       		Right = Right,
				       		Top = Top
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsSizeCell

		[Serializable]
		private partial class MergeOptionsSizeCell : IMergeOptionsSizeCell
		{
			/// <summary>
			/// The element name ToXml writes, either CellSize or TitleCellSize.
			/// MergeOptions.LoadXml uses it to tell the two cell kinds apart.
			/// </summary>
			private readonly string _tagName = string.Empty;

			/// <summary>
			/// Private so every instance gets a tag name. These bounds are the default-cell values;
			/// MergeOptionsSizes overrides them for title cells.
			/// </summary>
			private MergeOptionsSizeCell()
			{
				HeightMax = 60;
				HeightMin = 20;
				WidthMax = 110;
				WidthMin = 55;
			}

			public MergeOptionsSizeCell(string tagName) : this()
			{
				_tagName = tagName;
			}

			/// <summary>
			/// The tag comes from the node, so one class serves both CellSize and TitleCellSize.
			/// The attribute named Width holds WidthMin and the one named Height holds HeightMin.
			/// </summary>
			public MergeOptionsSizeCell(XmlNode node) : this()
			{
				_tagName = node.Name;
				XmlAttributeCollection nodeAttributes = node.Attributes;
				WidthMin = Converter.GetXmlValue(WidthMin, nodeAttributes[XmlMapSizes.Width]);
				WidthMax = Converter.GetXmlValue(WidthMax, nodeAttributes[XmlMapSizes.WidthMax]);
				HeightMin = Converter.GetXmlValue(HeightMin, nodeAttributes[XmlMapSizes.Height]);
				HeightMax = Converter.GetXmlValue(HeightMax, nodeAttributes[XmlMapSizes.HeightMax]);
			}

			#region IMergeOptionsSizeCell Members

			public int WidthMin { get; set; }

			public int WidthMax { get; set; }

			public int HeightMin { get; set; }

			public int HeightMax { get; set; }

			/// <summary>
			/// Writes the minimums under the plain Width and Height names and the maximums under
			/// WidthMax and HeightMax, matching the node constructor.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + _tagName);
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.Width, WidthMin));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.WidthMax, WidthMax));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.Height, HeightMin));
                builder.Append(Converter.GetXmlAttribute(XmlMapSizes.HeightMax, HeightMax));
                builder.Append("/>");
                return builder.ToString();
			}

			public IMergeOptionsSizeCell Clone()
			{
				var clone = new MergeOptionsSizeCell(_tagName)
				       	{
				       		HeightMax = HeightMax,
				       		HeightMin = HeightMin,
				       		WidthMax = WidthMax,
				       		WidthMin = WidthMin
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsSorts

		#region Nested type: MergeOptionsSorts

		[Serializable]
		private partial class MergeOptionsSorts : RowColEdge<int>, IMergeOptionsSorts
		{
			/// <summary>
			/// Row, Column and Edge are plain ints from the RowColEdge base, all 0 by default, and
			/// UseUnweightingData is false.
			/// </summary>
			public MergeOptionsSorts()
			{
				UseUnweightingData = false;
				Init();
			}

			/// <summary>
			/// Chains to the defaults, then resets the three sort values again before reading
			/// attributes. Each missing attribute keeps 0.
			/// </summary>
			public MergeOptionsSorts(XmlNode node) : this()
			{
				Init();
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Row = Converter.GetXmlValue(Row, nodeAttributes[XmlMapSorts.Row]);
				Column = Converter.GetXmlValue(Column, nodeAttributes[XmlMapSorts.Column]);
				Edge = Converter.GetXmlValue(Edge, nodeAttributes[XmlMapSorts.Edge]);
				UseUnweightingData = Converter.GetXmlValue(UseUnweightingData, nodeAttributes[XmlMapSorts.UseUnweighted]);
			}

			private void Init()
			{
				Row = 0;
				Column = 0;
				Edge = 0;
			}

			#region IMergeOptionsSorts Members

			public bool UseUnweightingData { get; set; }

			/// <summary>
			/// Writes the three sort types and the unweighted flag as attributes of a single Sort
			/// element.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();

                builder.Append("<" + XmlMapSorts.Sort);
                builder.Append(Converter.GetXmlAttribute(XmlMapSorts.Row, Row));
                builder.Append(Converter.GetXmlAttribute(XmlMapSorts.Column, Column));
                builder.Append(Converter.GetXmlAttribute(XmlMapSorts.Edge, Edge));
                builder.Append(Converter.GetXmlAttribute(XmlMapSorts.UseUnweighted, UseUnweightingData));
                builder.Append("/>");
                return builder.ToString();
			}

			/// <summary>
			/// All four values are value types, so this is a full copy.
			/// </summary>
			public IMergeOptionsSorts Clone()
			{
				var clone = new MergeOptionsSorts
				       	{
				       		UseUnweightingData = UseUnweightingData,
				       		Row = Row,
				       		Column = Column,
				       		Edge = Edge
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsSuppressions

		#region Nested type: MergeOptionsSuppressions

		[Serializable]
		private partial class MergeOptionsSuppressions : RowColEdge<IMergeOptionsSuppression>, IMergeOptionsSuppressions
		{
			/// <summary>
			/// Each axis starts inactive with threshold 0. Three-way suppression and individual
			/// edge handling start on.
			/// </summary>
			public MergeOptionsSuppressions()
			{
				Row = new MergeOptionsSuppression();
				Column = new MergeOptionsSuppression();
				Edge = new MergeOptionsSuppression();
				TreatEdgesIndividually = true;
				Enabled3WaySuppression = true;
				UseUnweightingData = false;
			}

			/// <summary>
			/// Activate and ThresholdValue are read per axis under axis-specific attribute names.
			/// Enabled3WaySuppression and TreatEdgesIndividually are set to true after reading, so
			/// the Use3Way and Irregular attributes that ToXml writes are not read back.
			/// </summary>
			public MergeOptionsSuppressions(XmlNode node) : this()
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Row.Activate = Converter.GetXmlValue(Row.Activate, nodeAttributes[XmlMapSuppressions.Row]);
				Row.ThresholdValue = Converter.GetXmlValue(Row.ThresholdValue, nodeAttributes[XmlMapSuppressions.RowThreshold]);
				Column.Activate = Converter.GetXmlValue(Column.Activate, nodeAttributes[XmlMapSuppressions.Column]);
				Column.ThresholdValue = Converter.GetXmlValue(Column.ThresholdValue, nodeAttributes[XmlMapSuppressions.ColumnThreshold]);
				Edge.Activate = Converter.GetXmlValue(Edge.Activate, nodeAttributes[XmlMapSuppressions.Edge]);
				Edge.ThresholdValue = Converter.GetXmlValue(Edge.ThresholdValue, nodeAttributes[XmlMapSuppressions.EdgeThreshold]);
				UseUnweightingData = Converter.GetXmlValue(UseUnweightingData, nodeAttributes[XmlMapSuppressions.UseUnweighted]);
				Enabled3WaySuppression = true;
				TreatEdgesIndividually = true;
			}

			#region IMergeOptionsSuppressions Members

			public bool UseUnweightingData { get; set; }

			public bool Enabled3WaySuppression { get; set; }

			public bool TreatEdgesIndividually { get; set; }

			/// <summary>
			/// Writes each axis's Activate and ThresholdValue as attributes of this element. The
			/// per-axis objects contribute no XML of their own.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();

                builder.Append("<" + XmlMapSuppressions.Suppressions);
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.Row, Row.Activate));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.RowThreshold, Row.ThresholdValue));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.Column, Column.Activate));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.ColumnThreshold, Column.ThresholdValue));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.Edge, Edge.Activate));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.EdgeThreshold, Edge.ThresholdValue));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.UseUnweighted, UseUnweightingData));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.Enable3Ways, Enabled3WaySuppression));
                builder.Append(Converter.GetXmlAttribute(XmlMapSuppressions.TreatEdgesIndividually, TreatEdgesIndividually));
                builder.Append("/>");
                return builder.ToString();
			}

			/// <summary>
			/// Each axis is cloned so the copy's thresholds can be changed on their own.
			/// </summary>
			public IMergeOptionsSuppressions Clone()
			{
				var clone = new MergeOptionsSuppressions
				       	{
				       		Enabled3WaySuppression = Enabled3WaySuppression,
				       		TreatEdgesIndividually = TreatEdgesIndividually,
				       		UseUnweightingData = UseUnweightingData,
				       		Row = Row.Clone(),
				       		Column = Column.Clone(),
				       		Edge = Edge.Clone()
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsSuppression

		[Serializable]
		private partial class MergeOptionsSuppression : IMergeOptionsSuppression
		{
			/// <summary>
			/// Inactive with threshold 0, which is the state SetJSONSuppression treats as default.
			/// </summary>
			public MergeOptionsSuppression()
			{
				ThresholdValue = 0;
				Activate = false;
			}

			#region IMergeOptionsSuppression Members

			public bool Activate { get; set; }

			public double ThresholdValue { get; set; }

			/// <summary>
			/// Returns empty because the parent MergeOptionsSuppressions writes this object's two
			/// values under axis-specific attribute names.
			/// </summary>
			public string ToXml()
			{
				return string.Empty;
			}

			public IMergeOptionsSuppression Clone()
			{
				var clone = new MergeOptionsSuppression
				       	{
				       		Activate = Activate,
				       		ThresholdValue = ThresholdValue
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptionsTotals

		#region Nested type: MergeOptionsTotals

		[Serializable]
		private partial class MergeOptionsTotals : RowColEdge<IMergeOptionsTotal>, IMergeOptionsTotals
		{
			/// <summary>
			/// Row, column and edge totals start visible at the beginning with the caption Total;
			/// the question total starts hidden.
			/// </summary>
			public MergeOptionsTotals()
			{
				Init();
			}

			/// <summary>
			/// Starts from the Init defaults and replaces the total for each matching child. The
			/// column child must be named exactly "column" in lowercase because the switch compares
			/// case-sensitively, while Row, Edge and Question are capitalised.
			/// </summary>
			public MergeOptionsTotals(XmlNode node)
			{
				Init();

				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					XmlNode child = node.ChildNodes[i];
					switch (child.Name)
					{
						case XmlMapTotals.Row:
							Row = new MergeOptionsTotal(child);
							break;
						case XmlMapTotals.Column:
							Column = new MergeOptionsTotal(child);
							break;
						case XmlMapTotals.Edge:
							Edge = new MergeOptionsTotal(child);
							break;
						case XmlMapTotals.Question:
							Question = new MergeOptionsTotal(child);
							break;
					}
				}
			}

			/// <summary>
			/// The question total is made hidden after construction; its other settings stay at the
			/// MergeOptionsTotal defaults.
			/// </summary>
			private void Init()
			{
				Row = new MergeOptionsTotal(XmlMapTotals.Row);
				Column = new MergeOptionsTotal(XmlMapTotals.Column);
				Edge = new MergeOptionsTotal(XmlMapTotals.Edge);
				Question = new MergeOptionsTotal(XmlMapTotals.Question) { Visible = false };
			}

			#region IMergeOptionsTotals Members

			public IMergeOptionsTotal Question { get; set; }

			/// <summary>
			/// Writes the four totals in a fixed order inside a Total element. Each uses its own
			/// tag name, so the node constructor can match them in any order.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMapTotals.Total + ">");
                builder.Append(Row.ToXml());
                builder.Append(Column.ToXml());
                builder.Append(Edge.ToXml());
                builder.Append(Question.ToXml());
                builder.Append("</" + XmlMapTotals.Total + ">");
                return builder.ToString();
			}

			/// <summary>
			/// Each total is cloned, keeping its tag name, so the copy writes the same XML.
			/// </summary>
			public IMergeOptionsTotals Clone()
			{
				var clone = new MergeOptionsTotals
				       	{
				       		Row = Row.Clone(),
				       		Column = Column.Clone(),
				       		Edge = Edge.Clone(),
				       		Question = Question.Clone()
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#region Nested type: MergeOptionsTotal

		[Serializable]
		private partial class MergeOptionsTotal : IMergeOptionsTotal
		{
			/// <summary>
			/// Caption given to every total built from a tag name.
			/// </summary>
			private const string DefaultTotalCaption = "Total";
			private readonly string _tagName = string.Empty;

			/// <summary>
			/// Defaults: visible, shown at the beginning, captioned Total.
			/// </summary>
			public MergeOptionsTotal(string tagName)
			{
				Caption = DefaultTotalCaption;
				ShowAtBeginning = true;
				Visible = true;
				_tagName = tagName;
			} 

			/// <summary>
			/// The tag is taken from the node so the total writes back under the same element name.
			/// Visible starts true, so a node without IsTotal still gives a visible total.
			/// </summary>
			public MergeOptionsTotal(XmlNode node)
			{
				_tagName = node.Name;
				Visible = true;
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Visible = Converter.GetXmlValue(Visible, nodeAttributes[XmlMapTotals.Visible]);
				ShowAtBeginning = Converter.GetXmlValue(ShowAtBeginning, nodeAttributes[XmlMapTotals.Before]);
				Caption = Converter.GetXmlValue(Caption, nodeAttributes[XmlMapTotals.Caption]);
			}

			#region IMergeOptionsTotal Members

			public bool Visible { get; set; }

			public bool ShowAtBeginning { get; set; }

			public string Caption { get; set; }

			/// <summary>
			/// Writes visibility, position and caption under IsTotal, IsBefore and Caption.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + _tagName);
                builder.Append(Converter.GetXmlAttribute(XmlMapTotals.Visible, Visible));
                builder.Append(Converter.GetXmlAttribute(XmlMapTotals.Before, ShowAtBeginning));
                builder.Append(Converter.GetXmlAttribute(XmlMapTotals.Caption, Caption));
                builder.Append("/>");
                return builder.ToString();
			}

			/// <summary>
			/// The tag-name constructor keeps the element name; the three settings are then copied
			/// over its defaults.
			/// </summary>
			public IMergeOptionsTotal Clone()
			{
				var clone = new MergeOptionsTotal(_tagName)
				       	{
				       		Visible = Visible,
				       		ShowAtBeginning = ShowAtBeginning,
				       		Caption = Caption
				       	};
				return clone;
			}

			#endregion
		}

		#endregion

		#endregion

		#region MergeOptions

		#region Nested type: MergeOptions

		[Serializable]
		private partial class MergeOptions : IMergeOptions
		{
			/// <summary>
			/// Passed to every part that needs question or language lookups, and to the interpreter
			/// and script adaptor that are built on demand.
			/// </summary>
			private readonly IContext _context;
			/// <summary>
			/// Left out of serialization. Interpret builds them again whenever either is null, so a
			/// deserialized instance recreates them on first use.
			/// </summary>
			[NonSerialized]
			private IEvroZoContext _evroZoContext;
			[NonSerialized]
			private IInterpreter _interpreter;
			/// <summary>
			/// Set only by the XML constructor. While loading, it maps stored sub-population ids,
			/// and it is passed to the advanced-sort JSON output.
			/// </summary>
			private readonly IXTabDefinitionContext _definitionContext;
			/// <summary>
			/// An all-defaults instance created on the first JSON call and kept. The JSON writers
			/// compare each setting against it.
			/// </summary>
			private IMergeOptions _default;

			/// <summary>
			/// Every part starts at its own defaults, so no part is ever null after construction.
			/// The XML constructor then replaces parts as it finds them.
			/// </summary>
			public MergeOptions(IContext context)
			{
				_context = context;
				_definitionContext = null;
				Chart = new MergeOptionsChart();
				Export = new MergeOptionsExport();
				Headers = new MergeOptionsHeaders();
				Sizes = new MergeOptionsSizes();
				NumberFormattings = new MergeOptionsNumberFormattings();
				Breaks = new MergeOptionsBreaks();
				Suppressions = new MergeOptionsSuppressions();
				Sortings = new MergeOptionsSorts();
				Cleanup = new MergeOptionsCleanup();
				Captions = new MergeOptionsCaptions();
				Totals = new MergeOptionsTotals();
				AdvancedSorts = new MergeOptionsAdvancedSorts(context);
				RawData = new MergeOptionsRawData();
			}

			/// <summary>
			/// _definitionContext is assigned before LoadXml because the advanced-sort parser reads
			/// it during loading.
			/// </summary>
			public MergeOptions(IContext context, XmlNode node, IXTabDefinitionContext definitionContext)
				: this(context)
			{
				_definitionContext = definitionContext;
				LoadXml(node);
			}

			/// <summary>
			/// A root not named MergeOptions is ignored and all defaults stay. Children are matched
			/// by name in any order, unknown names are skipped, and a repeated name replaces the
			/// earlier result. Size children update parts of the existing Sizes object instead of
			/// replacing it.
			/// </summary>
			private void LoadXml(XmlNode node)
			{
				if (node.Name != XmlMergeoptions) return;

				for (int i = 0; i < node.ChildNodes.Count; i++)
				{
					XmlNode child = node.ChildNodes[i];

					switch (child.Name)
					{
						case XmlMapTotals.Total:
							Totals = new MergeOptionsTotals(child);
							break;
						case XmlMapCaptions.Captions:
							Captions = new MergeOptionsCaptions(child);
							break;
						case XmlMapSorts.Sort:
							Sortings = new MergeOptionsSorts(child);
							break;
						case XmlMapSuppressions.Suppressions:
							Suppressions = new MergeOptionsSuppressions(child);
							break;
						case XmlMapCleanup.Cleanup:
							Cleanup = new MergeOptionsCleanup(child);
							break;
						// The literal Breaks equals XmlMapBreaks.Breaks, the tag that
						// MergeOptionsBreaks.ToXml writes.
						case "Breaks":
							Breaks = new MergeOptionsBreaks(child);
							break;
						case XmlMapSizes.Cell:
							Sizes.DefaultCells = new MergeOptionsSizeCell(child);
							break;
						case XmlMapSizes.TitleCell:
							Sizes.TitleCells = new MergeOptionsSizeCell(child);
							break;
						case XmlMapSizes.Title:
							Sizes.Title = new MergeOptionsSizeTitle(child);
							break;
						case XmlMapSizes.Proportions:
							InitSizeProportions(child);
							break;
						case XmlMapSizes.Margins:
							Sizes.Margins = new MergeOptionsSizeMargins(child);
							break;
						case XmlMapNumberFormattings.NumberFormattings:
							NumberFormattings = new MergeOptionsNumberFormattings(child);
							break;
						case XmlMapHeaders.Headers:
							Headers = new MergeOptionsHeaders(child);
							break;
						case XmlMapExport.Export:
							Export = new MergeOptionsExport(child);
							break;
						case XmlMapChart.Chart:
							Chart = new MergeOptionsChart(child);
							break;
						case XmlMapAdvancedSorts.AdvancedSorts:
							AdvancedSorts = new MergeOptionsAdvancedSorts(_context, child, _definitionContext);
							break;
						case XmlMapRawData.RawData:
							RawData = new MergeOptionsRawData(child);
							break;
					}
				}
			}

			/// <summary>
			/// Both flags keep their current value when the attribute is absent, so a
			/// CellProportions element with only Row leaves the column setting at its default of
			/// true.
			/// </summary>
			private void InitSizeProportions(XmlNode node)
			{
				XmlAttributeCollection nodeAttributes = node.Attributes;
				Sizes.SameRowsHeight = Converter.GetXmlValue(Sizes.SameRowsHeight, nodeAttributes[XmlMapSizes.SameRowHeight]);
				Sizes.SameColumnsWidth = Converter.GetXmlValue(Sizes.SameColumnsWidth, nodeAttributes[XmlMapSizes.SameColumnWidth]);
			}

			#region IMergeOptions Members

			/// <summary>
			/// Parts are settable so Clone and LoadXml can swap whole parts. Assigning one here
			/// replaces the previous object rather than copying into it.
			/// </summary>
			public IMergeOptionsTotals Totals { get; set; }

			public IMergeOptionsCaptions Captions { get; set; }

			public IMergeOptionsSorts Sortings { get; set; }

			public IMergeOptionsSuppressions Suppressions { get; set; }

			public IMergeOptionsCleanup Cleanup { get; set; }

			public IMergeOptionsBreaks Breaks { get; set; }

			public IMergeOptionsNumberFormattings NumberFormattings { get; set; }

			public IMergeOptionsSizes Sizes { get; set; }

			public IMergeOptionsHeaders Headers { get; set; }

			public IMergeOptionsExport Export { get; set; }

			public IMergeOptionsChart Chart { get; set; }

			public IMergeOptionsAdvancedSorts AdvancedSorts { get; set; }

			public IMergeOptionsRawData RawData { get; set; }

			/// <summary>
			/// Flattens the tree into the engine's DorreVan.MergeOptions. Booleans go through
			/// Converter.ToInt. Caption types go through Convert.ToInt16, which throws
			/// OverflowException for values outside the short range, while sort types and
			/// CalculationAlignment use plain casts to short.
			/// </summary>
			public DorreVan.MergeOptions ToAVSMergeOptions()
			{
				var o = new DorreVan.MergeOptions();
				o.isTotalRow = Converter.ToInt(Totals.Row.Visible);
				o.isTotalRowBefore = Converter.ToInt(Totals.Row.ShowAtBeginning);
				o.strTotalCaptionRow = Totals.Row.Caption;
				o.isTotalColumn = Converter.ToInt(Totals.Column.Visible);
				o.isTotalColumnBefore = Converter.ToInt(Totals.Column.ShowAtBeginning);
				o.strTotalCaptionColumn = Totals.Column.Caption;
				o.isTotalEdge = Converter.ToInt(Totals.Edge.Visible);
				o.isTotalEdgeBefore = Converter.ToInt(Totals.Edge.ShowAtBeginning);
				o.strTotalCaptionEdge = Totals.Edge.Caption;
				o.isTotalQuestion = Converter.ToInt(Totals.Question.Visible);
				o.isTotalQuestionBefore = Converter.ToInt(Totals.Question.ShowAtBeginning);
				o.strTotalCaptionQuestion = Totals.Question.Caption;
				o.nQuestionCaptionType = Convert.ToInt16(Captions.QuestionCaptionTabType);
				o.nTitleQuestionCaptionType = Convert.ToInt16(Captions.QuestionCaptionTitleType);
				o.nSuperpositionTitleQuestionCaptionType = Convert.ToInt16(Captions.QuestionCaptionSuperpositionType);
				o.isShowCalcCaption = Converter.ToInt(Captions.ShowCalculationCaptions);
				// Both engine calculation-caption switches take the same ShowCalculationCaptions
				// value.
				o.isShowStatCalcCaption = Converter.ToInt(Captions.ShowCalculationCaptions);
				// The engine's isEmptyRowPerQuestion takes QuestionCaptionsInTheirOwnRow, while
				// isEmptyRowAfterQuestion takes EmptyRowPerQuestion. The names cross over, so
				// check this pairing before editing.
				o.isEmptyRowPerQuestion = Converter.ToInt(Captions.QuestionCaptionsInTheirOwnRow);
				o.isEmptyRowAfterQuestion = Converter.ToInt(Captions.EmptyRowPerQuestion);
				o.isEmptyRowAfterResponse = Converter.ToInt(Captions.EmptyRowPerResponse);
				o.isShowQuestionCaptionRow = Converter.ToInt(Captions.ShowQuestionCaptionsInRow);
				o.isShowResponseCaptionRow = Converter.ToInt(Captions.ShowResponseCaptionsInRow);
				o.isShowQuestionCaptionColumn = Converter.ToInt(Captions.ShowQuestionCaptionsInColumn);
				o.isShowQuestionCaptionEdge = Converter.ToInt(Captions.ShowQuestionCaptionsInEdge);
				o.isTotalOrderLetter = Converter.ToInt(Captions.ShowColumnOrderLetterInTotal);
				o.isShowRowOrderLetter = Converter.ToInt(Captions.ShowRowOrderLetterForSig);
				o.isShowColumnOrderLetter = Converter.ToInt(Captions.ShowColumnOrderLetterForSig);
				o.isEdgeTotalOrderLetter = Converter.ToInt(Captions.ShowColumnOrderLetterInEdgeTotal);
				o.isSuperposeResponses = Converter.ToInt(Captions.SuperposeResponses);
				o.isRemoveEmptyRows = Converter.ToInt(Suppressions.Row.Activate);
				o.dRowThreshold = Suppressions.Row.ThresholdValue;
				o.isRemoveEmptyColumns = Converter.ToInt(Suppressions.Column.Activate);
				o.dColumnThreshold = Suppressions.Column.ThresholdValue;
				o.isRemoveEmptyEdges = Converter.ToInt(Suppressions.Edge.Activate);
				o.dEdgeThreshold = Suppressions.Edge.ThresholdValue;
				o.isUseUnweightedForSuppression = Converter.ToInt(Suppressions.UseUnweightingData);
				// Three-way and per-edge suppression are sent as on regardless of the stored
				// flags, matching the values the XML loader forces.
				o.isUse3WaySuppression = Converter.ToInt(true);
				o.isSuppressionPerEdge = Converter.ToInt(true);
				o.nRowSortType = (short) Sortings.Row;
				o.nColumnSortType = (short) Sortings.Column;
				o.nEdgeSortType = (short) Sortings.Edge;
				o.isUseUnweightedForSort = Converter.ToInt(Sortings.UseUnweightingData);
				o.strCleanupScript = Cleanup.CleanupScript;
				// CalculationAlignment is sent as the engine's merge type, matching the MergeType
				// attribute name under which Breaks stores it.
				o.nMergeType = (short) Breaks.CalculationAlignment;
				o.isOneTabPerQuestionInRow = Converter.ToInt(Breaks.OnePagePerQuestionInRow);
				o.isOneTabPerQuestionInColumn = Converter.ToInt(Breaks.OnePagePerQuestionInColumn);
				o.isOneTabPerQuestionInEdge = Converter.ToInt(Breaks.OnePagePerQuestionInEdge);
				o.isOneTabPerResponseInEdge = Converter.ToInt(Breaks.OnePagePerResponseInEdge);
				o.isBreakRowFirst = Converter.ToInt(Breaks.BreakRowFirst);
				// Layout-based breaking is always sent as off, whatever BreakAccordingToPageLayout
				// holds.
				o.isBreakAccordingToLayout = 0;
				o.isCopyTotalRowInBreak = Converter.ToInt(Breaks.CopyTotalRowsInBreaks);
				o.isCopyTotalColumnInBreak = Converter.ToInt(Breaks.CopyTotalColumnInBreaks);
				o.isBreakIntoIndependentTables = Converter.ToInt(Breaks.RunBrokenTabsIndependently);
				o.isTranspose = Converter.ToInt(Breaks.Transpose);
				o.isGroupSuperposableInRow = Converter.ToInt(Breaks.GroupSuperposableQuestionInRows);
				o.isOverrideSubPopulations = Converter.ToInt(Breaks.OverrideSubPopulations);
				o.isNestEdges = Converter.ToInt(Breaks.NestEdges);
				o.nRightMargin = Sizes.Margins.Right;
				o.nLeftMargin = Sizes.Margins.Left;
				o.nTopMargin = Sizes.Margins.Top;
				o.nBottomMargin = Sizes.Margins.Bottom;
				o.isShowTitle = Converter.ToInt(Sizes.Title.Visible);
				o.nTitleTop = Sizes.Title.LocationTop;
				o.nTitleAlignment = Sizes.Title.Alignment;
				o.nCellWidth = Sizes.DefaultCells.WidthMin;
				o.nCellWidthMax = Sizes.DefaultCells.WidthMax;
				o.nCellHeight = Sizes.DefaultCells.HeightMin;
				o.nCellHeightMax = Sizes.DefaultCells.HeightMax;
				o.nTitleCellWidth = Sizes.TitleCells.WidthMin;
				o.nTitleCellWidthMax = Sizes.TitleCells.WidthMax;
				o.nTitleCellHeight = Sizes.TitleCells.HeightMin;
				o.nTitleCellHeightMax = Sizes.TitleCells.HeightMax;
				o.isRowsSameHeight = Converter.ToInt(Sizes.SameRowsHeight);
				o.isColsSameWidth = Converter.ToInt(Sizes.SameColumnsWidth);
				// Heights are passed as stored; only the texts go through Interpret.
				o.nHeaderHeight = Headers.Headers.Height;
				// Header and footer texts are passed through the keyword interpreter, so the
				// engine receives the interpreter's output rather than the stored text. Each call
				// may build the interpreter on first use.
				o.strRightHeader = Interpret(Headers.Headers.Right);
				o.strCenterHeader = Interpret(Headers.Headers.Center);
				o.strLeftHeader = Interpret(Headers.Headers.Left);
				// The left footer slot is filled further down from the footnote, not from
				// Footers.Left.
				o.nFooterHeight = Headers.Footers.Height;
				o.strRightFooter = Interpret(Headers.Footers.Right);
				o.strCenterFooter = Interpret(Headers.Footers.Center);
				// Chart break flags come from Chart and are separate from the table break flags in
				// Breaks.
				o.isOneChartPerQuestionInRow = Converter.ToInt(Chart.OnePagePerQuestionInRow);
				o.isOneChartPerQuestionInCol = Converter.ToInt(Chart.OnePagePerQuestionInColumn);
				o.isBreakRowFirstForChart = Converter.ToInt(Chart.BreakRowFirst);
				o.isTransposeChart = Converter.ToInt(Chart.Transpose);
				// Height change on the last row is always requested; no option controls it.
				o.isApplyHeightChangeOnLastRow = Converter.ToInt(true);
				// Each line of the interpreted top-left text becomes a paragraph, so "A\nB" gives
				// "<p>A</p><p>B</p>", and "\r\n" endings are consumed as well. An empty line has
				// no character for .+? to match, so its newline stays between the paragraphs.
				o.strTopLeftCell = new Regex("(.+?)(\\r?\\n|\\Z)", RegexOptions.Multiline).Replace(Interpret(Headers.TopLeft), "<p>$1</p>");
				o.strLeftFooter = new Regex("(.+?)(\\r?\\n|\\Z)", RegexOptions.Multiline).Replace(Interpret(Headers.Footnote), "<p>$1</p>");
				
				// Separators are set only when a context with a user is available; otherwise the
				// engine object keeps the values it was constructed with.
				if (_context != null && _context.User != null)
				{
					ILanguage userLangague = LanguageFactory.GetLanguage(_context, _context.User.LanguageId);
					o.strDecimalSeparator = userLangague.DecimalSymbol;
					o.strThousandSeparator = userLangague.ThousandSeparator;
				}

				// The array order Count, Percentage, Other matches the format codes 0, 1 and 2,
				// which serve as the engine's index i. Thousand grouping is switched on for all
				// three.
				IMergeOptionsNumberFormatting[] nf = {NumberFormattings.Count, NumberFormattings.Percentage, NumberFormattings.Other};
				for (short i = 0; i < 3; i++)
				{
					o.SetFormatThousandByThree(i, 1);
					// Digits is narrowed to short with a cast, while the small threshold and the
					// replacement texts are passed as stored.
					o.SetFormatDigits(i, (short) nf[i].Digits);
					o.SetFormatPercentage(i, Converter.ToInt(nf[i].ShowPercentageSign));
					o.SetFormatParenthesis(i, Converter.ToInt(nf[i].WrapTextWithParenthesis));
					o.SetFormatBlankZero(i, Converter.ToInt(nf[i].EnableZeroReplacement));
					o.SetFormatBlankString(i, nf[i].ReplaceZeroBy);
					o.SetFormatBlankSmall(i, Converter.ToInt(nf[i].EnableSmallReplacement));
					o.SetFormatSmallThreshold(i, nf[i].ReplaceSmallThreshold);
					o.SetFormatBlankSmallString(i,nf[i].ReplaceSmallBy);
				}
				return o;
			}

			/// <summary>
			/// Creates the context and interpreter on first use and reuses them. The same context
			/// object receives each new input in turn, and clones receive the same pair, so its
			/// Input always holds the most recent text. The result is the interpreter's Output
			/// converted to a string.
			/// </summary>
			private string Interpret(string text)
			{
				if (_evroZoContext == null || _interpreter == null)
				{
					_evroZoContext = new EvroZoContext(_context);
					_interpreter = KeywordsInterpreterFactory.GetDefaultInterpreter(_context);
				}
				_evroZoContext.Input = text;
				IEvroZoContextBase result = _interpreter.Interpret(_evroZoContext);
				return result.Output.ToString();
			}

			/// <summary>
			/// The order of sections here does not matter to LoadXml, which matches by name. Sizes
			/// adds five elements directly under the root, and AdvancedSorts adds nothing when no
			/// axis has a sort.
			/// </summary>
			public string ToXml()
			{
                StringBuilder builder = new StringBuilder();
                builder.Append("<" + XmlMergeoptions + ">");
                builder.Append(Breaks.ToXml());
                builder.Append(Captions.ToXml());
                builder.Append(Suppressions.ToXml());
                builder.Append(Sortings.ToXml());
                builder.Append(Cleanup.ToXml());
                builder.Append(AdvancedSorts.ToXml());
                builder.Append(Totals.ToXml());
                builder.Append(Sizes.ToXml());
                builder.Append(Headers.ToXml());
                builder.Append(NumberFormattings.ToXml());
                builder.Append(Export.ToXml());
                builder.Append(Chart.ToXml());
                builder.Append(RawData.ToXml());
                builder.Append("</" + XmlMergeoptions + ">");
                return builder.ToString();
			}

			/// <summary>
			/// Every part is deep-cloned, while the interpreter pair is shared with the clone by
			/// reference. The clone comes from the context-only constructor, so its definition
			/// context is null and its _default is built again on its first JSON call.
			/// </summary>
			public IMergeOptions Clone()
			{
				var clone = new MergeOptions(_context)
				{
					Totals = Totals.Clone(),
					Suppressions = Suppressions.Clone(),
					Sortings = Sortings.Clone(),
					Cleanup = Cleanup.Clone(),
					Sizes = Sizes.Clone(),
					NumberFormattings = NumberFormattings.Clone(),
					Headers = Headers.Clone(),
					Export = Export.Clone(),
					Chart = Chart.Clone(),
					Captions = Captions.Clone(),
					Breaks = Breaks.Clone(),
					AdvancedSorts = AdvancedSorts.Clone(),
					RawData = RawData.Clone(),
					_interpreter = _interpreter,
					_evroZoContext = _evroZoContext
				};
				return clone;
			}

			/// <summary>
			/// Non-verbose output: only settings that differ from the defaults are written.
			/// </summary>
			public string ToJSON()
			{
				return ToJSON(false);
			}

			/// <summary>
			/// Closes the object that ToJSONBuilder left open. If the builder reports empty, an
			/// empty string is returned instead of the JSON text.
			/// </summary>
			public string ToJSON(bool verbose)
			{
				var builder = ToJSONBuilder(verbose);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

			/// <summary>
			/// Returns the builder still open so a caller can append more keys before closing it.
			/// Each section is added only when its own writer returns non-empty text, so with all
			/// defaults and verbose off, no section appears.
			/// </summary>
			public JSONBuilder ToJSONBuilder(bool verbose)
			{
				var builder = new JSONBuilder();
				builder.OpenObject();

				string result = ToJSON(JSONMergeOptionNode.Rows, verbose);
				if (result != string.Empty)
				{
					builder.Append("rows", result, false);
				}

				result = ToJSON(JSONMergeOptionNode.Columns, verbose);
				if (result != string.Empty)
				{
					builder.Append("columns", result, false);
				}

				result = ToJSON(JSONMergeOptionNode.Edges, verbose);
				if (result != string.Empty)
				{
					builder.Append("edges", result, false);
				}

				result = ToJSON(JSONMergeOptionNode.Calculations, verbose);
				if (result != string.Empty)
				{
					builder.Append("calculations", result, false);
				}

				result = ToJSON(JSONMergeOptionNode.Results, verbose);
				if (result != string.Empty)
				{
					builder.Append("results", result, false);
				}

			    result = ToJSON(JSONMergeOptionNode.RawData, verbose);
			    if (result != string.Empty)
			    {
			        builder.Append("rawData", result, false);
			    }

			    return builder;
			}

			/// <summary>
			/// Selects which section ToJSON(nodeType, verbose) builds; the numbers only order the
			/// sections.
			/// </summary>
			private enum JSONMergeOptionNode
			{
				Rows = 0,
				Columns = 1,
				Edges = 2,
				Calculations = 3,
				Results = 4,
				RawData = 5
			}

			/// <summary>
			/// Builds _default on first use so every section compares against the same fresh
			/// defaults. The RawData section ignores verbose and always leaves out defaults.
			/// </summary>
			private string ToJSON(JSONMergeOptionNode nodeType, bool verbose)
			{
				if (_default == null)
				{
					_default = new MergeOptions(_context);
				}
				switch (nodeType)
				{
					case JSONMergeOptionNode.Rows:
						return ToJSONRows(verbose);
					case JSONMergeOptionNode.Columns:
						return ToJSONColumns(verbose);
					case JSONMergeOptionNode.Edges:
						return ToJSONEdges(verbose);
					case JSONMergeOptionNode.Calculations:
						return ToJSONCalculations(verbose);
					case JSONMergeOptionNode.Results:
						return ToJSONResults(verbose);
                    case JSONMergeOptionNode.RawData:
                        return RawData.ToJSON();
					default:
						return string.Empty;
				}
			}

			/// <summary>
			/// In verbose mode every key is written; otherwise only values that differ from the
			/// default. The int and string overloads below follow the same rule.
			/// </summary>
			private static void AddInJSONBuilder(JSONBuilder builder, string key, bool current, bool defaultValue, bool verbose)
			{
				if (!verbose)
				{
					builder.AppendIfDifferent(key, current, defaultValue);
				}
				else
				{
					builder.Append(key, current);
				}
			}

			private static void AddInJSONBuilder(JSONBuilder builder, string key, int current, int defaultValue, bool verbose)
			{
				if (!verbose)
				{
					builder.AppendIfDifferent(key, current, defaultValue);
				}
				else
				{
					builder.Append(key, current);
				}
			}

			private static void AddInJSONBuilder(JSONBuilder builder, string key, string current, string defaultValue,
			                                     bool verbose)
			{
				if (!verbose)
				{
					builder.AppendIfDifferent(key, current, defaultValue);
				}
				else
				{
					builder.Append(key, current);
				}
			}

			/// <summary>
			/// The rows section also carries the question total and the own-row caption flag, which
			/// have no column or edge counterpart. An empty object gives an empty string, and the
			/// rows key is then left out.
			/// </summary>
			private string ToJSONRows(bool verbose)
			{
				var builder = new JSONBuilder();

				builder.OpenObject();
				SetJSONTotal(builder, "total", Totals.Row, _default.Totals.Row, verbose);
				AddInJSONBuilder(builder, "showCaption", Captions.ShowQuestionCaptionsInRow, _default.Captions.ShowQuestionCaptionsInRow, verbose);
				SetJSONSuppression(builder, Suppressions.Row, _default.Suppressions.Row, verbose);
				AddInJSONBuilder(builder, "sort", Sortings.Row, _default.Sortings.Row, verbose);
				AddInJSONBuilder(builder, "breakTable", Breaks.OnePagePerQuestionInRow, _default.Breaks.OnePagePerQuestionInRow, verbose);
				AddInJSONBuilder(builder, "breakChart", Chart.OnePagePerQuestionInRow, _default.Chart.OnePagePerQuestionInRow, verbose);
				AddInJSONBuilder(builder, "copyTotal", Breaks.CopyTotalRowsInBreaks, _default.Breaks.CopyTotalRowsInBreaks, verbose);
				SetJSONTotal(builder, "totalQuestion", Totals.Question, _default.Totals.Question, verbose);
				AddInJSONBuilder(builder, "onTheirOwnRow", Captions.QuestionCaptionsInTheirOwnRow, _default.Captions.QuestionCaptionsInTheirOwnRow, verbose);
				SetJSONAdvancedSort(builder, AdvancedSorts.Row, verbose);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

			/// <summary>
			/// Same shape as the rows section for the column axis, without the question total and
			/// own-row entries.
			/// </summary>
			private string ToJSONColumns(bool verbose)
			{
				var builder = new JSONBuilder();

				builder.OpenObject();
				SetJSONTotal(builder, "total", Totals.Column, _default.Totals.Column, verbose);
				AddInJSONBuilder(builder, "showCaption", Captions.ShowQuestionCaptionsInColumn, _default.Captions.ShowQuestionCaptionsInColumn, verbose);
				SetJSONSuppression(builder, Suppressions.Column, _default.Suppressions.Column, verbose);
				AddInJSONBuilder(builder, "sort", Sortings.Column, _default.Sortings.Column, verbose);
				AddInJSONBuilder(builder, "breakTable", Breaks.OnePagePerQuestionInColumn, _default.Breaks.OnePagePerQuestionInColumn, verbose);
				AddInJSONBuilder(builder, "breakChart", Chart.OnePagePerQuestionInColumn, _default.Chart.OnePagePerQuestionInColumn, verbose);
				AddInJSONBuilder(builder, "copyTotal", Breaks.CopyTotalColumnInBreaks, _default.Breaks.CopyTotalColumnInBreaks, verbose);
				SetJSONAdvancedSort(builder, AdvancedSorts.Column, verbose);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

			/// <summary>
			/// The edges section adds response breaking and nesting, which exist only for edges.
			/// </summary>
			private string ToJSONEdges(bool verbose)
			{
				var builder = new JSONBuilder();

				builder.OpenObject();
				SetJSONTotal(builder, "total", Totals.Edge, _default.Totals.Edge, verbose);
				AddInJSONBuilder(builder, "showCaption", Captions.ShowQuestionCaptionsInEdge, _default.Captions.ShowQuestionCaptionsInEdge, verbose);
				SetJSONSuppression(builder, Suppressions.Edge, _default.Suppressions.Edge, verbose);
				AddInJSONBuilder(builder, "sort", Sortings.Edge, _default.Sortings.Edge, verbose);
				AddInJSONBuilder(builder, "breakTable", Breaks.OnePagePerQuestionInEdge, _default.Breaks.OnePagePerQuestionInEdge, verbose);
				AddInJSONBuilder(builder, "breakTableOnResponses", Breaks.OnePagePerResponseInEdge, _default.Breaks.OnePagePerResponseInEdge, verbose);
				AddInJSONBuilder(builder, "nested", Breaks.NestEdges, _default.Breaks.NestEdges, verbose);
				SetJSONAdvancedSort(builder, AdvancedSorts.Edge, verbose);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

			/// <summary>
			/// Calculation settings: caption visibility and alignment, the latter stored on Breaks
			/// as CalculationAlignment.
			/// </summary>
			private string ToJSONCalculations(bool verbose)
			{
				var builder = new JSONBuilder();
				builder.OpenObject();
				AddInJSONBuilder(builder, "showCaption", Captions.ShowCalculationCaptions, _default.Captions.ShowCalculationCaptions, verbose);
				AddInJSONBuilder(builder, "align", Breaks.CalculationAlignment, _default.Breaks.CalculationAlignment, verbose);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

			/// <summary>
			/// TopLeft and Footnote are compared with the default instance's empty strings, so any
			/// text makes them appear. The cleanup script is written as stored, not interpreted.
			/// </summary>
			private string ToJSONResults(bool verbose)
			{
				var builder = new JSONBuilder();
				builder.OpenObject();
				AddInJSONBuilder(builder, "topLeftCell", Headers.TopLeft, _default.Headers.TopLeft, verbose);
				AddInJSONBuilder(builder, "footnote", Headers.Footnote, _default.Headers.Footnote, verbose);
				AddInJSONBuilder(builder, "singlePage", Breaks.OnePageForEveryThing, _default.Breaks.OnePageForEveryThing, verbose);
				AddInJSONBuilder(builder, "transposeTable", Breaks.Transpose, _default.Breaks.Transpose, verbose);
				AddInJSONBuilder(builder, "transposeChart", Chart.Transpose, _default.Chart.Transpose, verbose);
				AddInJSONBuilder(builder, "superpose", Captions.SuperposeResponses, _default.Captions.SuperposeResponses, verbose);
				AddInJSONBuilder(builder, "overrideSubPopulations", Breaks.OverrideSubPopulations, _default.Breaks.OverrideSubPopulations, verbose);
				AddInJSONBuilder(builder, "useUnweightedForSuppression", Suppressions.UseUnweightingData, _default.Suppressions.UseUnweightingData, verbose);
				AddInJSONBuilder(builder, "cleanupScript", Cleanup.CleanupScript, _default.Cleanup.CleanupScript, verbose);
				builder.CloseObject();
				return builder.IsEmpty ? string.Empty : builder.ToString();
			}

			/// <summary>
			/// Encodes a total as [position, caption], where position is 0 for hidden, 1 for shown
			/// at the beginning and 2 for shown at the end. For example, a visible total at the end
			/// captioned Sum gives [2, "Sum"]. Non-verbose output skips a total only when all three
			/// fields equal the default.
			/// </summary>
			private static void SetJSONTotal(JSONBuilder builder, string key, IMergeOptionsTotal total, IMergeOptionsTotal def, bool verbose)
			{
				if (!verbose)
				{ 
					if (total.Visible == def.Visible && total.Caption == def.Caption && total.ShowAtBeginning == def.ShowAtBeginning) return;
				}
				int postition = 0;
				if (total.Visible)
				{
					postition = total.ShowAtBeginning ? 1 : 2;
				}
				var jsonArray = new ArrayList { postition, total.Caption };
				builder.Append(key, jsonArray);
			}

			/// <summary>
			/// Skips unset sorts unless verbose. Scripts are beautified by the script adaptor and
			/// left out when the result is empty. The question object and responseIndex appear only
			/// when a key is set. The builder compares Properties against their defaults using the
			/// definition context.
			/// </summary>
			private void SetJSONAdvancedSort(JSONBuilder builder, IMergeOptionsAdvancedSort advancedSort, bool verbose)
			{
				if (!verbose &&  advancedSort.CalculationCode == -1) return;
				var adpt = SyvonixScriptAdaptorFactory.GetAdaptor(_context);
				var jsonAdvancedSortBuilder = new JSONBuilder();
				jsonAdvancedSortBuilder.OpenObject();
				jsonAdvancedSortBuilder.Append("calculation", advancedSort.CalculationCode);
				jsonAdvancedSortBuilder.AppendIfDifferent("calculationScript", adpt.Beautify(advancedSort.Script), "");
				jsonAdvancedSortBuilder.AppendIfDifferent("calculationBaseScript", adpt.Beautify(advancedSort.BaseScript), "");
				if (advancedSort.QuestionKey != string.Empty)
				{
					var jsonQuestionBuilder = new JSONBuilder();
					jsonQuestionBuilder.OpenObject();
					jsonQuestionBuilder.AppendIfDifferent("key", advancedSort.QuestionKey, "");
					jsonQuestionBuilder.AppendIfDifferent("shortcut", advancedSort.QuestionShortcut, "");
					jsonQuestionBuilder.CloseObject();
					jsonAdvancedSortBuilder.Append("question", jsonQuestionBuilder);
					jsonAdvancedSortBuilder.Append("responseIndex", advancedSort.ResponseIndex);
				}
			    jsonAdvancedSortBuilder.Append("ascending", advancedSort.Ascending);
				jsonAdvancedSortBuilder.Append(advancedSort.Properties, _definitionContext, eJSONItemPropertyCompare.DefaultValue);

				
				jsonAdvancedSortBuilder.CloseObject();
				builder.Append("advancedSort", jsonAdvancedSortBuilder);
			}

			/// <summary>
			/// A suppression is written as its threshold when active and as an empty string when
			/// inactive, so one key carries both the switch and the threshold. For example, active
			/// with threshold 5 gives 5.
			/// </summary>
			private static void SetJSONSuppression(JSONBuilder builder, IMergeOptionsSuppression suppression, IMergeOptionsSuppression def, bool verbose)
			{
				if (!verbose)
				{
					if (suppression.Activate == def.Activate && suppression.ThresholdValue == def.ThresholdValue) return;
				}
				if (suppression.Activate)
				{
					builder.Append("suppression", suppression.ThresholdValue);
				}
				else
				{
					builder.Append("suppression", String.Empty);
				}
			}

			#endregion
		}

		#endregion

		#endregion

		#region Consts

		/// <summary>
		/// Element names for the AdvancedSorts block. Row, Column and Edge are the per-axis element
		/// names, and the rest are child elements inside each axis; Ascending is stored as Asc.
		/// </summary>
		private static class XmlMapAdvancedSorts
		{
			public const string AdvancedSorts = "AdvancedSorts";
			public const string Row = "Row";
			public const string Column = "Column";
			public const string Edge = "Edge";
			public const string CalcCode = "CalcCode";
			public const string Script = "Script";
			public const string BaseScript = "BaseScript";
			public const string Ascending = "Asc";
			public const string Shortcut = "Shortcut";
			public const string QuestionKey = "QuestionKey";
			public const string Response = "Response";
			public const string Level = "Level";
			public const string SubPopulation = "SubPopulation";
			public const string Weighting = "Weighting";
			public const string Universe = "Universe";
		}

		/// <summary>
		/// Attribute names for the Breaks element. RowFirst and TransposeTable hold the same text
		/// as the literals BreakOrder and Transpose used in MergeOptionsBreaksBase, and
		/// CalculationAlign is stored as MergeType.
		/// </summary>
		private static class XmlMapBreaks
		{
			public const string Breaks = "Breaks";
			public const string CalculationAlign = "MergeType";
			public const string Row = "Row";
			public const string Column = "Column";
			public const string Edge = "Edge";
			public const string EdgeResponse = "ResponseEdge";
			public const string RowFirst = "BreakOrder";
			public const string OnLayout = "BreakOnLayout";
			public const string GroupSuperposableQuestion = "GroupSuperposable";
            public const string CopyTotalRow = "CopyRow";
			public const string CopyTotalColumn = "CopyColumn";
            public const string TransposeTable = "Transpose";
			public const string IndependentTables = "IndependentTables";
			public const string OnePageForEverything = "OnePageForEverything";
			public const string OverwriteSubPopulation = "OverrideSubPopulation";
			public const string NestEdges = "NestEdges";
		}

		/// <summary>
		/// The caption element is named ShowCaption. QuestionInTheirOwnRow and EdgeInTheirOwnCol
		/// are stored under names that read like empty-row and empty-column flags.
		/// </summary>
		private static class XmlMapCaptions
		{
			public const string Captions = "ShowCaption";
			public const string TabType = "QuestionCaption";
			public const string TitleType = "TitleQCaption";
			public const string SuperpositionType = "SuperpositionQCaption";
			public const string Calculation = "Calculation";
			public const string QuestionRow = "QuestionRow";
			public const string QuestionColumn = "QuestionColumn";
			public const string QuestionEdge = "QuestionEdge";
			public const string ResponseRow = "ResponseRow";
			public const string QuestionInTheirOwnRow = "IsEmptyRow";
			public const string EdgeInTheirOwnCol = "EmptyColPerEdge";
			public const string EmptyRowAfterQuestion = "IsEmptyRowAfterQuestion";
			public const string EmptyRowAfterResponse = "IsEmptyRowAfterResponse";
			public const string EmptyColAfterEdge = "EmptyColAfterEdge";
			public const string ColumnLetterForSig = "IsOrderColumn";
			public const string RowLetterForSig = "IsOrderRow";
			public const string ColumnLetterForEdge = "IsEdgeTotalOrderColumn";
			public const string ColumnLetterForTotal = "IsTotalOrderColumn";
			public const string Superpose = "Superpose";
		}

		/// <summary>
		/// Chart breaks use BreakRow and BreakCol instead of the Row and Column names that Breaks
		/// uses.
		/// </summary>
		private static class XmlMapChart
		{
			public const string Chart = "Charts";
			public const string BreakRow = "BreakRow";
			public const string BreakColumn = "BreakCol";
		}

		/// <summary>
		/// Tag of the element whose content becomes the cleanup script.
		/// </summary>
		private static class XmlMapCleanup
		{
			public const string Cleanup = "Cleanup";
		}

		/// <summary>
		/// NumeralIndent0 and NumeralIndent1 store SummaryNumeralResult and SummaryNumeralPage.
		/// </summary>
		private static class XmlMapExport
		{
			public const string Export = "Export";
			public const string ImageType = "ImageType";
			public const string AddSummaryPage = "Summary";
			public const string SingleFile = "SingleFile";
			public const string OneTabPerSheet = "OneTabPerSheet";
			public const string NumeralResult = "NumeralIndent0";
			public const string NumeralPage = "NumeralIndent1";
		}

		/// <summary>
		/// HeaderInfo wraps the header, footer, top-left cell and footnote written by
		/// MergeOptionsHeaders.
		/// </summary>
		private static class XmlMapHeaders
		{
			public const string Headers = "HeaderInfo";
			public const string Header = "Header";
			public const string Footer = "Footer";
			public const string Left = "Left";
			public const string Center = "Center";
			public const string Right = "Right";
			public const string Height = "Height";
			public const string TopLeftCell = "TopLeftCell";
			public const string Footnote = "Footnote";
		}

		/// <summary>
		/// Formats wraps one CellFormat element per slot, told apart by the Code attribute.
		/// </summary>
		private static class XmlMapNumberFormattings
		{
			public const string NumberFormattings = "Formats";
			public const string NumberAlign = "NumberAlign";
			public const string NumberFormatting = "CellFormat";
			public const string Code = "Code";
			public const string Digits = "Digits";
			public const string Parenthesis = "Parent";
			public const string Percentage = "Percentage";
			public const string EnableZeroReplacement = "Blank0";
			public const string ReplaceZeroBy = "Blank";
			public const string EnableSmallReplacement = "BlankSmall";
			public const string ReplaceSmallBy = "SmallBy";
			public const string ReplaceSmallThreshold = "SmallThr";
		}

        /// <summary>
        /// Attribute names for the RawData element, each the same as its property name.
        /// </summary>
        private static class XmlMapRawData
        {
            public const string RawData = "RawData";
            public const string ResponsesSeparator = "ResponsesSeparator";
            public const string DisplayValue = "DisplayValue";
            public const string ReplaceNumericDKBy = "ReplaceNumericDKBy";
            public const string ReplaceNumericNABy = "ReplaceNumericNABy";
            public const string ReplaceDateTimeDKBy = "ReplaceDateTimeDKBy";
            public const string ReplaceDateTimeNABy = "ReplaceDateTimeNABy";
            public const string DateTimeFormat = "DateTimeFormat";
        }

		/// <summary>
		/// Top is used by both the title and the margins, which is possible because they sit on
		/// different elements. SameRowHeight and SameColumnWidth are the Row and Column attributes
		/// of CellProportions.
		/// </summary>
		private static class XmlMapSizes
		{
			public const string Cell = "CellSize";
			public const string TitleCell = "TitleCellSize";
			public const string Width = "Width";
			public const string WidthMax = "WidthMax";
			public const string Height = "Height";
			public const string HeightMax = "HeightMax";
			public const string Title = "Title";
			public const string TitleVisible = "Show";
			public const string TitleTop = "Top";
			public const string TitleAlignment = "Alignment";
			public const string Margins = "Margins";
			public const string MarginsLeft = "Left";
			public const string MarginsRight = "Right";
			public const string MarginsBottom = "Bottom";
			public const string MarginsTop = "Top";
			public const string Proportions = "CellProportions";
			public const string SameColumnWidth = "Column";
			public const string SameRowHeight = "Row";
		}

		/// <summary>
		/// The Sort element carries one int attribute per axis plus the unweighted flag.
		/// </summary>
		private static class XmlMapSorts
		{
			public const string Sort = "Sort";
			public const string Row = "Row";
			public const string Column = "Column";
			public const string Edge = "Edge";
			public const string UseUnweighted = "UseUnweighted";
		}

		/// <summary>
		/// Use3Way and Irregular are written by ToXml, but the loader sets both flags to true
		/// instead of reading them.
		/// </summary>
		private static class XmlMapSuppressions
		{
			public const string Suppressions = "Suppression";
			public const string Row = "Row";
			public const string Column = "Column";
			public const string Edge = "Edge";
			public const string RowThreshold = "RowThreshold";
			public const string ColumnThreshold = "ColumnThreshold";
			public const string EdgeThreshold = "EdgeThreshold";
			public const string UseUnweighted = "UseUnweighted";
			public const string Enable3Ways = "Use3Way";
			public const string TreatEdgesIndividually = "Irregular";

		}

		/// <summary>
		/// Column is the lowercase "column", unlike the other axis names, and the totals child
		/// elements must match it exactly.
		/// </summary>
		private static class XmlMapTotals
		{
			public const string Total = "Total";
			public const string Row = "Row";
			public const string Column = "column";
			public const string Edge = "Edge";
			public const string Question = "Question";
			public const string Visible = "IsTotal";
			public const string Before = "IsBefore";
			public const string Caption = "Caption";
		}

		#endregion
        

		/// <summary>
		/// Root element name that LoadXml checks and ToXml writes.
		/// </summary>
		public const string XmlMergeoptions = "MergeOptions";
		public const string XmlExport = "Export";
		public const string XmlHeader = "Header";
		public const string XmlFooter = "Footer";

		/// <summary>
		/// Public values for the raw-data separator. The column value is the same string as the
		/// totals' lowercase column name.
		/// </summary>
		public const string ResponsesSeparatorLine = "line";
		public const string ResponsesSeparatorColumn = XmlMapTotals.Column;

		/// <summary>
		/// Returns an unset sort on each axis, bound to the given context for later question
		/// lookups.
		/// </summary>
		public static IMergeOptionsAdvancedSorts GetAdvancedSorts(IContext context)
		{
            return new MergeOptionsAdvancedSorts(context);
		}

		/// <summary>
		/// Default export settings, which IsDefault accepts.
		/// </summary>
		public static IMergeOptionsExport GetExportOptions()
		{
            return new MergeOptionsExport();
		}

		/// <summary>
		/// A node not named Export gives default settings.
		/// </summary>
		public static IMergeOptionsExport GetExportOptions(XmlNode node)
		{
            return new MergeOptionsExport(node);
		}

		/// <summary>
		/// Creates an empty header with height 0 under the given tag name; MergeOptionsHeaders and
		/// MergeOptionsExport use it for their defaults.
		/// </summary>
		public static IMergeOptionsHeader GetHeader(string tagName)
		{
            return new MergeOptionsHeader(tagName);
		}

		/// <summary>
		/// Sets the three texts as given, with no &lt;br&gt; conversion, and height 0.
		/// </summary>
		public static IMergeOptionsHeader GetHeader(string tagName, string left, string center, string right)
		{
            return new MergeOptionsHeader(tagName, left, center, right);
		}

		/// <summary>
		/// Default page header (height 55) and footer (height 30), with empty top-left cell and
		/// footnote.
		/// </summary>
		public static IMergeOptionsHeaders GetHeaders()
		{
            return new MergeOptionsHeaders();
		}

		/// <summary>
		/// Default formats: Count with no decimals, Percentage with one decimal and a sign, Other
		/// with one decimal.
		/// </summary>
		public static IMergeOptionsNumberFormattings GetNumberFormattings()
		{
            return new MergeOptionsNumberFormattings();
		}

		/// <summary>
		/// Every part is at its defaults and there is no definition context.
		/// </summary>
		public static IMergeOptions GetMergeOptions(IContext context)
		{
            return new MergeOptions(context);
		}

		/// <summary>
		/// Builds options from XML. definitionContext is kept for sub-population lookups during
		/// loading and for the advanced-sort JSON output.
		/// </summary>
		public static IMergeOptions GetMergeOptions(IContext context, XmlNode node, IXTabDefinitionContext definitionContext)
		{
            return new MergeOptions(context, node, definitionContext);
		}
	}
}
