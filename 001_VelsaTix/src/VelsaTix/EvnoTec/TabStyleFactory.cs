/*
 * Loads, caches, converts and exports table styles stored as rows of AV_TabStyles. The static
 * factory methods build TabStyle objects from an id, an XML node, a data row or from nothing.
 * TabStyleCollection fills itself from a sharing or group query and adds the global default and
 * virtual styles. Each TabStyle rewrites legacy CSS selectors into LESS nested under
 * table.askiatable plus its root class, compiles it with dotless, checks selectors before saving
 * and can zip an exportable copy. The default style is cached in one static field shared by every
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using VelsaTix.SyvonixAnalysis;
using VelsaTix.Analysis.UserData;
using VelsaTix.TelneNo;
using VelsaTix.TelneNo.Connectors;
using VelsaTix.LorreLio;
using MelveZo;
using System.Xml;
using System.Text.RegularExpressions;
using EvnoTec;

namespace VelsaTix.EvnoTec {
	public sealed class TabStyleFactory {
		#region <Members>
		/// <summary>
		/// Set as ObjectTypeName by every TabStyle constructor and passed to GetSharedSqlString to
		/// pick the styles shared with a user.
		/// </summary>
		public const string ObjectType = "tabstyle";
		/// <summary>
		/// CanDelete refuses to remove the style with this id.
		/// </summary>
		private const int DefaultStyleId = 1;
		/// <summary>
		/// These three values are passed to every Init call and DbObjectComposite so that all
		/// styles map onto the same table, key column and name column.
		/// </summary>
		private const string _tableName = "AV_TabStyles";
		private const string _key = "TabStyleId";
		private const string _name = "TabStyleName";
		#endregion
		#region <XML - Functions>
		/// <summary>
		/// Element name that ToXml writes and that the XML constructor requires, or it records an
		/// error.
		/// </summary>
		public const string XmlStyle = "Style";
		/// <summary>
		/// Filled by GetDefaultTabStyle and returned directly on later calls; the fallback
		/// TabStyle(1) objects built on failed reads are never stored here.
		/// </summary>
		private static ITabStyle _defaultTabStyle = null;
		#endregion
		#region <Static - Functions>
		/// <summary>
		/// User collections include the virtual styles; group collections do not.
		/// </summary>
		public static ITabStyleCollection GetCollection(User myUser) {
			return new TabStyleCollection(myUser);
		}
		public static ITabStyleCollection GetCollection(global::LorreLio.Group myGroup) {
			return new TabStyleCollection(myGroup);
		}

		/// <summary>
		/// New unsaved style whose Version is preset to 300.
		/// </summary>
		public static ITabStyle GetTabStyle() {
			ITabStyle toReturn = new TabStyle();
			return toReturn;
		}

		
		/// <summary>
		/// Lookup order: the cache, then the row with DefaultV6=-1 and Version 300, then the
		/// lowest-id Version 300 row with APPlyTo = 4, which is flagged as default in the database
		/// and reloaded. When a reader is null or no row is found, a new TabStyle(1) is returned
		/// uncached, so the next call queries again.
		/// </summary>
		public static ITabStyle GetDefaultTabStyle() {
			if (_defaultTabStyle != null) {
				return _defaultTabStyle;
			}
			string sqlQuery = "SELECT * FROM AV_TabStyles WHERE DefaultV6=-1 AND Version=300";
			Query query = QueryFactory.GetQuery();
			IDataReader reader = query.GetReader(sqlQuery);
			// The schema is read once and reused to build the DbObjectComposite for both queries.
			DataTable schema = query.GetSchemaTable(_tableName);
			if (reader == null) {
				//No default tab style
				return new TabStyle(1);
			}
			// Only the first row is read; if several rows carry the flag, whichever the reader
			// returns first is cached.
			if (reader.Read()) {
				_defaultTabStyle = GetTabStyle(new DbObjectComposite(_tableName, _key, _name, schema, reader));
			}
			// The reader is closed before the same Query object issues the fallback query.
			reader.Close();
			if (_defaultTabStyle == null) {
				//No table style marked as default
				sqlQuery = "SELECT TOP 1 *  FROM AV_TabStyles WHERE Version = 300 and APPlyTo = 4 order by TabStyleId;";
				reader = query.GetReader(sqlQuery);
				if (reader == null) {
					//No default tab style
					return new TabStyle(1);
				}
				if (reader.Read()) {
					_defaultTabStyle = GetTabStyle(new DbObjectComposite(_tableName, _key, _name, schema, reader));
				}
				reader.Close();
				if (_defaultTabStyle == null) {
					return new TabStyle(1);
				}
				//Update the record to be DefaultV6=true
				sqlQuery = "UPDATE AV_TabStyles SET DefaultV6=-1 WHERE TabStyleId = " + _defaultTabStyle.Id.ToString();
				// With the flag written, later cache misses find this row through the first query.
				query.Execute(sqlQuery);
				//Reload the default tabstyle
				_defaultTabStyle = new TabStyle(_defaultTabStyle.Id);
			}
			if (_defaultTabStyle == null) {
				return new TabStyle(1);
			}
			return _defaultTabStyle;
		}

		/// <summary>
		/// Loads by id and runs ReloadStyles, which may upgrade and save an older version.
		/// </summary>
		public static ITabStyle GetTabStyle(int tabStyleId) {
			ITabStyle toReturn = new TabStyle(tabStyleId);
			return toReturn;
		}

		
		public static ITabStyle GetTabStyle(XmlNode node, VelsaTix.Analysis.UserData.ePortfolioItemLoadingType loadingType) {
			ITabStyle toReturn = new TabStyle(node, loadingType);
			return toReturn;
		}

		
		/// <summary>
		/// Builds from an already read row without running ReloadStyles, so Styles stays null until
		/// ReloadStyles is called.
		/// </summary>
		public static ITabStyle GetTabStyle(DbObjectComposite dbObject) {
			ITabStyle toReturn = new TabStyle(dbObject);
			return toReturn;
		}
		#endregion
		#region <TabStyleCollection>
		/// <summary>
		/// Fills itself once in its constructor; ToJSON appends each item's JSON to a single
		/// JSONBuilder.
		/// </summary>
		class TabStyleCollection:BasicListBase<ITabStyle>, ITabStyleCollection {
			#region <Constructors>
			/// <summary>
			/// Shared styles for the user, plus the virtual styles.
			/// </summary>
			public TabStyleCollection(User myUser) {
				string sqlQuery = DbObjectCollectionBase.GetSharedSqlString(ObjectType, _tableName, _key, _name, myUser);
				InitCollection(sqlQuery,true);
			}

			/// <summary>
			/// Group styles only; no virtual styles are added.
			/// </summary>
			public TabStyleCollection(global::LorreLio.Group myGroup) {
				string sqlQuery = DbObjectCollectionBase.GetSQLString(_tableName, _key, _name, myGroup);
				InitCollection(sqlQuery,false);
			}
			#endregion
			#region<PrivateFunctions>
			/// <summary>
			/// Adds rows from the query, then the global default if no loaded style is flagged,
			/// then virtual styles when loadVirtual is true.
			/// </summary>
			private void InitCollection(string sqlQuery, bool loadVirtual) {
				Query query = QueryFactory.GetQuery();
				DataTable schema = query.GetSchemaTable(_tableName);
                
				//Add System Table Styles
				IDataReader reader = query.GetReader(sqlQuery);
				while (reader != null && reader.Read()) {
					// Rows below Version 300 are skipped; with rows at 210 and 300, only the 300
					// row is added. The cast expects an int column.
					if ((int)reader["Version"] >= 300) {
						Add(new TabStyle(new DbObjectComposite(_tableName, _key, _name, schema, reader)));
					}
				}
                if (reader != null) {
                    reader.Close();
                }
				//Add virtual if no default user table style
				bool defaultUserFound = false;
				foreach (ITabStyle style in this) {
					if (style.IsDefault) {
						defaultUserFound = true;
						break;
					}
				}
				// The global default is added only when it is really flagged, so a fallback
				// TabStyle(1) is appended only if row 1 itself has DefaultV6 set.
				if (!defaultUserFound) {
					ITabStyle defaultStyle = TabStyleFactory.GetDefaultTabStyle();
					if (defaultStyle.IsDefault) {
						Add(defaultStyle);
					}
				}
				if (!loadVirtual) {
					return;
				}
				//Add Virtual Objects
				IVirtualObjectCollection virtualTabStyles = VirtualObjectFactory.GetCollection(_tableName);
				foreach (IVirtualObject virtualObject in virtualTabStyles) {
					Add(new TabStyle(virtualObject.Id));
				}
			}
			#endregion
			#region <IJSONTransformableVerbosable>
			public string ToJSON(bool verbose) {
				JSONBuilder builder = new JSONBuilder();
				foreach (ITabStyle item in this) {
					builder.Append(item.ToJSON(verbose));
				}
				return builder.ToString();
			}
			public string ToJSON() {
				return ToJSON(false);
			}
			#endregion
		}

		#endregion

		#region <TabStyle>
		/// <summary>
		/// Table style record held in MyDbObject columns, with CSS conversion, validation, export
		/// and serialization.
		/// </summary>
		private sealed class TabStyle:DbObjectBase, ITabStyle {
			#region <Consts>
			private const string XmlId = "ID";
			private const string XmlName = "name";
			private const string XmlVersion = "Version";
			#endregion
			#region <Constructors>
			/// <summary>
			/// Every constructor sets ObjectTypeName and PermissionKey before Init.
			/// </summary>
			public TabStyle() {
				ObjectTypeName = TabStyleFactory.ObjectType;
				PermissionKey = "tabStyles";
				Init(_tableName, _key, _name);
                //by default version is 300
                MyDbObject[TabStyleFactory.TabStyle.XmlVersion].Value = 300;
			}

			/// <summary>
			/// Loads the stored row and parses its definition through ReloadStyles.
			/// </summary>
			public TabStyle(int tabStyleId) {
				ObjectTypeName = TabStyleFactory.ObjectType;
				PermissionKey = "tabStyles";
				Init(_tableName, _key, _name, tabStyleId);
				ReloadStyles();
			}

			public TabStyle(DbObjectComposite dbObject) {
				ObjectTypeName = TabStyleFactory.ObjectType;
				PermissionKey = "tabStyles";
				Init(dbObject);
			}

			/// <summary>
			/// Imports a Style element: with Dynamic loading an existing live record is used as
			/// loaded; otherwise the XML name, definition and version overwrite the fields and a
			/// save follows when needed.
			/// </summary>
			public TabStyle(XmlNode node, ePortfolioItemLoadingType loadingType) {
				ObjectTypeName = TabStyleFactory.ObjectType;
				PermissionKey = "tabStyles";
				Init(_tableName, _key, _name);
				// On a wrong element name the object is left empty and ReloadStyles is not run.
				if (node.Name != TabStyleFactory.XmlStyle) {
					this.MyLastException = new Exception("Incorrect tag name of tab style");
					return;
				}
				XmlAttributeCollection atts = node.Attributes;
				if (atts != null) {
					int _id = global::MelveZo.Converter.GetXmlValue(0, atts[TabStyleFactory.TabStyle.XmlId]);
                    // A missing ID or an empty body switches to Dynamic loading of style 1, so
                    // <Style ID="7"></Style> loads style 1 instead of importing.
                    if (_id == 0 || node.InnerText.Length==0)
                    {
                        loadingType = ePortfolioItemLoadingType.Dynamic;
                        _id = 1;
                    }

					Init(_tableName, _key, _name, _id);
                    // An existing, non-deleted record is kept as stored, and ReloadStyles is
                    // skipped on this path.
                    if (loadingType == ePortfolioItemLoadingType.Dynamic && this.Id != 0 && this.IsDeleted == false)
                    {
                        return;
                    }

					bool needSave = false;

					MyDbObject[_key].Value = _id;
					MyDbObject[_name].Value =
						global::MelveZo.Converter.GetXmlValue(string.Empty, atts[TabStyleFactory.TabStyle.XmlName]);
					// Only a changed definition marks the record for saving; a new name or version
					// alone does not.
					if (MyDbObject["Definition"].ValueAsString != node.InnerText) {
						MyDbObject["Definition"].Value = node.InnerText;
						needSave = true;
					}
                    // A missing Version attribute gives 201, which UpdateDefinition later treats
                    // as an older version.
                    MyDbObject[TabStyleFactory.TabStyle.XmlVersion].Value = global::MelveZo.Converter.GetXmlValue(201, atts[TabStyleFactory.TabStyle.XmlVersion]);

					if (IsDeleted) {
						needSave = true;
					}

                    // With an unchanged definition on a live record, the XML name and version stay
                    // in memory only. Otherwise the key is set to 0 before SaveTemporary.
                    if (needSave) {
                        MyDbObject[_key].Value = 0;
                        SaveTemporary();
                    }
				}
				// Runs even when the node has no attributes, parsing whatever definition Init
				// loaded.
				ReloadStyles();
			}
			#endregion
			#region <Properties>
			/// <summary>
			/// Reads the DefaultV6 column as a boolean.
			/// </summary>
			public bool IsDefault {
				get {
					return MyDbObject["DefaultV6"].ValueAsBool;
				}
			}
			#region RootClassName
			/// <summary>
			/// Class appended to table.askiatable to scope compiled rules; Save derives it from
			/// Name when it is empty.
			/// </summary>
			public string RootClassName {
				get {
					return MyDbObject["RootClassName"].ValueAsString;
				}
				set {
					MyDbObject["RootClassName"].Value = value;
				}
			}
			#endregion
			#region Definition
			public string Definition {
				get {
					return MyDbObject["Definition"].ValueAsString;
				}
				set {
					MyDbObject["Definition"].Value = value;
				}
			}
			#endregion
            #region Version
            /// <summary>
            /// Read-only here; it changes only through MyDbObject writes in the constructors and
            /// UpdateDefinition.
            /// </summary>
            public int Version
            {
                get
                {
                    return MyDbObject[XmlVersion].ValueAsInt;
                }
            }
            #endregion
			#endregion
			#region <Methodes>
            /// <summary>
            /// Parses first so UpdateDefinition can inspect Styles; UpdateDefinition may append a
            /// rule and save.
            /// </summary>
            public void ReloadStyles() {
                Styles = new CSSParser(this.Definition);
                UpdateDefinition();
            }
            /// <summary>
            /// Null for objects built from a row until ReloadStyles runs.
            /// </summary>
            public ICSSParser Styles
            {
                get;
                set;
            }

			/// <summary>
			/// Definitions already containing table.askiatable are returned as is, scoped unless
			/// exporting. Other definitions have their legacy selectors renamed, the border-table
			/// border pulled out, and all rules nested inside one table.askiatable block. The
			/// result is lowercased.
			/// </summary>
			private string GetLessDefinition(bool forExport = false) {
				string css = Definition;
				// Case-sensitive ordinal check.
				if (css.IndexOf("table.askiatable", StringComparison.Ordinal) != -1) {
					//Class names found so it's a 300 style
					if (!forExport) {
						// With root class "blue", "table.askiatable td" becomes
						// "table.askiatable.blue td".
						css = css.Replace("table.askiatable", "table.askiatable." + RootClassName);
					}
					return css;
				}
				// convert obsolete selectors 2.0.0 
				Hashtable selectors = new Hashtable() {
					{ @"(brdtable|btbl)" ,"border-table"},
					{ @"(brdnonehorz|bnonex)","no-horiz-border"},
					{ @"(brdnonevert|bnoney)","no-vert-border"},
					{ @"(brdcalculationhorz|bcalcx)","border-calc-row"},
					{ @"(brdcalculationvert|bcalcy)","border-calc-col"},
					{ @"(brdresponsehorz|brspx)","border-resp-row"},
					{ @"(brdresponsevert|brspy)","border-resp-col"},
					{ @"(brdedgevert|brspz)","border-resp-edge"},
					{ @"(brdquestionhorz|bqnx|bqnz)","border-quest-row"},
					{ @"(brdquestionvert|bqny)","border-quest-col"},
					{ @"(brdcaptionhorz|bcapx)","border-caption-row"},
					{ @"(brdcaptionvert|bcapy)","border-caption-col"},
					{ @"(brdinsidehorz|brdinsidehorzin|brdinsidehorzout|binx)","border-inside-row"},
					{ @"(brdinsidevert|brdinsidevertin|brdinsidevertout|biny)","border-inside-col"},
					{ @"(brdoutsidevert|brdoutsiderightvertin|brdoutsiderightvertout|bouty)","border-last-col"},
					{ @"(brdoutsidehorz|brdoutsidebottomhorzin|brdoutsidebottomhorzout|boutx)","border-last-row"},
					{ @"(title)","first-cell"},
					{ @"(calculationcaptioninrow|calcx)","calc-row"},
					{ @"(calculationcaptionincol|calcy)","calc-col"},
					{ @"(questioncaptioninrow|qnx)","quest-row"},
					{ @"(questioncaptionincol|qny)","quest-col"},
					{ @"(questioncaptioninedge|qnz)","quest-edge"},
					{ @"(responsecaptioninrow|rspx)","resp-row"},
					{ @"(responsecaptionincol|rspy)","resp-col"},
					{ @"(responsecaptioninedge|rspz)","resp-edge"},
					{ @"(totalcaptioninrow|totx)","total-row"},
					{ @"(totalcaptionincol|toty)","total-col"},
					{ @"(totalcaptioninedge|totz)","total-edge"},
                    { @"(totalcaptioninquestion|totq)", "total-quest" },
					{ @"(result|nbr)","number"},
					{ @"(responseorderincol|rspordery)","resp-order-col"}
				};
				// Each old selector is replaced only in the form ".name {", ignoring case, and the
				// space before the brace is dropped: ".bcalcx {" becomes ".border-calc-row{".
				foreach (string oldSelector in selectors.Keys) {
					string patternOld = @"\." + oldSelector + @"\s*{";
					Regex regEx = new Regex(patternOld, RegexOptions.IgnoreCase | RegexOptions.Multiline);
					css = regEx.Replace(css, "." + selectors[oldSelector] + "{");
				}
				// Runs after renaming, so it finds legacy borders too; the lazy capture stops at
				// the first semicolon before "}", so ".border-table{border:1px solid #ccc;}"
				// yields "1px solid #ccc".
				Regex regex = new Regex(@"\.border-table\s*{border\s*:\s*(.*?);\s*}", RegexOptions.IgnoreCase);
				Match match = regex.Match(css);
				string defaultBorder = "3px solid #000000";
				if (match.Success) {
					//match.groups[1] is the border rule value, i.e 1px solid black
					defaultBorder = match.Groups[1].Value;
				}
				// The legacy rules are appended inside this block, so LESS nesting prefixes each
				// of them with the table selector: ".number{...}" compiles under
				// "table.askiatable.blue .number".
				StringBuilder sb = new StringBuilder();
				if (!forExport) {
					sb.Append("table.askiatable." + RootClassName + "  {");
				}
				else {
					sb.Append("table.askiatable {");
				}
				sb.Append("table-layout:fixed;");
				sb.Append("border:" + defaultBorder + ";");
				sb.Append("caption p {");
				sb.Append("padding:5px;");
				sb.Append("font-weight:bold;");
				sb.Append("text-align:left;");
				sb.Append("}");
				sb.Append("td, th { padding:5px; }");
				sb.Append("col.table-column-title {");
					sb.Append("width:150px;");
					sb.Append("min-width:80px;");
					sb.Append("max-width:300px;");
				sb.Append("}");
				sb.Append("col.table-column-value {");
					sb.Append("width:150px;");
					sb.Append("min-width:80px;");
					sb.Append("max-width:120px;");
				sb.Append("}");
				sb.Append(css);
				sb.Append("}");
				// Lowercasing covers values and the root class as well as selectors.
				return sb.ToString().ToLowerInvariant();
			}

			/// <summary>
			/// Minified CSS scoped by the root class; verbose ToJSON compiles it again on each
			/// call.
			/// </summary>
			public string GetCompiledDefinition() {
				string css = GetLessDefinition(false);
				dotless.Core.configuration.DotlessConfiguration configuration = new dotless.Core.configuration.DotlessConfiguration();
				configuration.MinifyOutput = true;
				css = dotless.Core.Less.Parse(css, configuration);
				return css;
			}

			/// <summary>
			/// The stream is checked first, then the index page, selectors page, style file and,
			/// for Less, less.js are loaded. Any failure sets MyLastException and closes the stream
			/// before the zip is written.
			/// </summary>
			public void Export(eTabStyleFormat format, Stream outputStream) {

				if (outputStream == null) {
					this.MyLastException = new Exception("Could not export the table style because the output stream argument is null");
					return;
				}

				string indexContent = GetIndexFileContent(format);

				if (string.IsNullOrEmpty(indexContent)) {
					this.MyLastException = new Exception("Could not read the `TabStyleIndex` from the resources");
					outputStream.Flush();
					outputStream.Close();
					return;
				}

				string selectorContent = VelsaTix.MelveZo.ResourcesManagerUtil.GetFileContent("TabStyleSelectors");

				if(string.IsNullOrEmpty(selectorContent)) {
					this.MyLastException = new Exception("Could not read the `TabStyleSelectors` from the resources");
					outputStream.Flush();
					outputStream.Close();
					return;
				}

				string styleContent = GetStyleFileContent(format);

				if (string.IsNullOrEmpty(styleContent)) {
					this.MyLastException = new Exception("The style definition is empty");
					outputStream.Flush();
					outputStream.Close();
					return;
				}

				string styleExtension = format == eTabStyleFormat.Less ? ".less" : ".css";

				string lessCoreContent = string.Empty;

				if (format == eTabStyleFormat.Less) {

					lessCoreContent = VelsaTix.MelveZo.ResourcesManagerUtil.GetFileContent("less");

					if (string.IsNullOrEmpty(lessCoreContent)) {
						this.MyLastException = new Exception("Could not read the `less` from the resources");
						outputStream.Flush();
						outputStream.Close();
						return;
					}

				}
				// Entries sit in a folder named after the root class; root "blue" with Css2 gives
				// blue/index.html, blue/selectors.html and blue/blue.css.
				ZipperMemoryStream zipper = new ZipperMemoryStream(outputStream);
				zipper.AddFile(RootClassName + "/index.html", indexContent, Encoding.UTF8);
				zipper.AddFile(RootClassName + "/selectors.html", selectorContent, Encoding.UTF8);
				zipper.AddFile(RootClassName + "/" + RootClassName + styleExtension, styleContent, Encoding.UTF8);
				if (format == eTabStyleFormat.Less) {
					zipper.AddFile(RootClassName + "/less.js", lessCoreContent, Encoding.UTF8);
				}
				// When Close reports failure, the stream is closed here and any error from that is
				// ignored.
				bool closed = zipper.Close();
				if (!closed) {
					try {
						outputStream.Close();
					}
					catch { }
				}
			}

			/// <summary>
			/// Fills the name placeholder and the header tag; Css2 links the .css file, and any
			/// other format inlines a LESS config and loads the .less and less.js files that Export
			/// adds to the zip.
			/// </summary>
			private string GetIndexFileContent(eTabStyleFormat format) {
				string content = VelsaTix.MelveZo.ResourcesManagerUtil.GetFileContent("TabStyleIndex");
				if (string.IsNullOrEmpty(content)) {
					return content;
				}
				content = content.Replace("#tabstylename#", Name);
				string headerContent;
				if (format == eTabStyleFormat.Css2) {
					headerContent = "<link rel=\"stylesheet\" href=\"" + RootClassName + ".css\" />";
				}
				else {
					headerContent = "<script type=\"text/javascript\">\r\n";
					headerContent += "\t\tless = {\r\n";
					headerContent += "\t\t\tenv\t:'development',\r\n";
					headerContent += "\t\t\tasync\t:false,\r\n";
					headerContent += "\t\t\tfileAsynch\t:false,\r\n";
					headerContent += "\t\t\trelativeUrls\t:false\r\n";
					headerContent += "\t\t};\r\n";
					headerContent += "\t</script>\r\n";
					headerContent += "\t<link rel=\"stylesheet/less\" href=\"" + RootClassName + ".less\" />\r\n";
					headerContent += "\t<script type=\"text/javascript\" src=\"less.js\"></script>";
				}

				content = content.Replace("<syvonix:header/>", headerContent);
				return content;
			}

			/// <summary>
			/// Uses the unscoped export definition and also strips any remaining root-class suffix.
			/// Less returns this text; other formats compile it unminified.
			/// </summary>
			private string GetStyleFileContent(eTabStyleFormat format) {
				string lessContent = GetLessDefinition(true);
				lessContent = lessContent.Replace("table.askiatable." + RootClassName, "table.askiatable");
				if (format == eTabStyleFormat.Less) {
					return lessContent;
				}
				dotless.Core.configuration.DotlessConfiguration configuration = new dotless.Core.configuration.DotlessConfiguration();
				configuration.MinifyOutput = false;
				return dotless.Core.Less.Parse(lessContent, configuration);
			}
			#endregion
			#region
			/// <summary>
			/// Version 210 is left alone. Below 210, a .totQ rule copied from .totX is appended
			/// when missing. Any version other than 210 or 300 is reparsed, set to 210 and saved,
			/// so 201 gains .totQ and becomes 210, while 250 becomes 210 without it.
			/// </summary>
			private void UpdateDefinition() {
                if (this.Version == 210)
                {
						return;
					}
                if (this.Version < 210)
                {
					if (Styles == null) {
						this.Styles = new CSSParser(Definition);
					}
					//Add the missing --total-ques
					if (!Styles.Contains("totQ")) {
						// Copies the initial declarations of the totX rule into the new totQ rule.
						ICSSSelector totQ = Styles["totX"];
						string toAdd = ".totQ {" + totQ.GetInitialDefinition() + "}";
							// Appended to the stored text only; it is parsed below, because every
							// version under 210 also reaches that block.
							MyDbObject["Definition"].ValueAsString += toAdd;
						}
				}

				//if the tab is not in V6 format, we should export it in the right format

				if ((this.Version != 210)&&(this.Version != 300))
				{
						this.Styles = new CSSParser(Definition);
						MyDbObject[XmlVersion].Value = 210;
						// Save goes through CanSave, so the upgrade is written only if the
						// definition passes its checks.
						this.Save();
					}
				}
			#endregion
			#region <Events>
			/// <summary>
			/// Keeps only letters, digits, underscores and hyphens from Name and lowercases them:
			/// "My Style #2" gives "mystyle2".
			/// </summary>
			private string GetRootClassName() {
				string rootclassName = string.Empty;
				Regex invalidAlphaRegex = new Regex(@"([a-zA-Z0-9_-])");
				MatchCollection matches = invalidAlphaRegex.Matches(Name);

				rootclassName = matches.Cast<Match>()
					.SelectMany(m => m.Captures.Cast<Capture>(), (m, c) => c)
					.Aggregate(rootclassName, (current, c) => current + c.Value);

				return rootclassName.ToLower().Trim();
			}
			#endregion
			#region<ReferenceObject>
			/// <summary>
			/// Checks edit permission, a non-empty definition, a successful dotless parse to
			/// compressed CSS, and that every compiled selector starts with table.askiatable,
			/// before the base checks.
			/// </summary>
			protected override bool CanSave() {
				if (!CanEditSharingItem(0, true)) {
					return false;
				}
				if (string.IsNullOrEmpty(Definition)) {
					this.MyLastException = new Exception("The table style defintion is empty");
					return false;
				}
				string css = string.Empty;
				try {
					dotless.Core.Parser.Parser parser = new dotless.Core.Parser.Parser();
					dotless.Core.Parser.Tree.Ruleset rules = parser.Parse(Definition, null);
					dotless.Core.Parser.Infrastructure.Env env = new dotless.Core.Parser.Infrastructure.Env();
					env.Compress = true;
					css = rules.ToCSS(env);
				}
				catch (Exception ex) {
					this.MyLastException = ex;
					return false;
				}
				if (string.IsNullOrEmpty(css)) {
					this.MyLastException = new Exception("The table style definition could not be parsed, unknow exception");
					return false;
				}
				List<string> selectors = new List<string>();
				// Rules are split on "}", the part before "{" is taken, and it is split on commas:
				// "table.askiatable td,.x{color:red}" yields "table.askiatable td" and ".x", and
				// ".x" fails the check.
				foreach (string[] definitions in css.Split('}').Where(rule=>rule.Length > 0).Select(rule=>rule.Split('{')).Where(ruleDef=>ruleDef.Length == 2).Select(ruleDef=>ruleDef[0].Split(','))) {
					selectors.AddRange(definitions.Select(t=>t.Trim()).Where(selector=>selector.Length>0));
				}
				StringBuilder invalidSelectors = new StringBuilder();
				// Case-sensitive prefix test under the invariant culture.
				foreach (string selector in selectors.Where(selector => selector.StartsWith("table.askiatable", false,System.Globalization.CultureInfo.InvariantCulture) == false)) {
					if (invalidSelectors.Length > 0) {
						invalidSelectors.Append(", ");
					}
					invalidSelectors.Append(selector);
				}
				if (invalidSelectors.Length > 0) {
					this.MyLastException = new Exception("Invalid selector(s) was found. All selectors must start with \"table.askiatable\"");
					return false;
				}

				return base.CanSave();
			}
			/// <summary>
			/// The root class is filled before the base save, so a new style gets its class from
			/// Name.
			/// </summary>
			public override bool Save() {
				if (RootClassName == string.Empty) {
					//If root class is null, we force the new unique value
					RootClassName = this.GetRootClassName();
				}
				bool saved = base.Save();
				return saved;
			}
			/// <summary>
			/// Besides the sharing permission, style 1 and any style flagged as default cannot be
			/// deleted.
			/// </summary>
			protected override bool CanDelete() {
				if (!CanDeleteSharingItem(0, true)) {
					return false;
				}
				if (Id == TabStyleFactory.DefaultStyleId || IsDefault) {
					this.MyLastException = new Exception("Cannot remove the default style");
					return false;
				}
				return true;
			}
			#endregion
			#region<IXMLTransformable>
			/// <summary>
			/// Writes the same element and attributes that the XML constructor reads, with the
			/// definition HTML-encoded as the body.
			/// </summary>
			public string ToXml() {
				StringBuilder myXml = new StringBuilder();

				myXml.Append("<" + TabStyleFactory.XmlStyle);
				myXml.Append(global::MelveZo.Converter.GetXmlAttribute(TabStyleFactory.TabStyle.XmlId, Id));
				myXml.Append(global::MelveZo.Converter.GetXmlAttribute(TabStyleFactory.TabStyle.XmlName, Name));
				myXml.Append(global::MelveZo.Converter.GetXmlAttribute(TabStyleFactory.TabStyle.XmlVersion, Version));
				myXml.Append(">");
				myXml.Append(global::MelveZo.Converter.HTMLEncode(Definition));
				myXml.Append("</" + TabStyleFactory.XmlStyle + ">");
				return myXml.ToString();
			}
			#endregion
			#region <IJSONTransformableVerbosable>
			/// <summary>
			/// isDefault is written only when true; verbose output adds the root class and the
			/// compiled CSS. The md5, permission and resharing fields are always present.
			/// </summary>
			public string ToJSON(bool verbose) {
				JSONBuilder builder = new JSONBuilder();
				builder.OpenObject();
				builder.Append("id", Id);
				builder.Append(TabStyleFactory.TabStyle.XmlName, Name);
				if (IsDefault) {
					builder.Append("isDefault", IsDefault);
				}
				if (verbose) {
					builder.Append("root", RootClassName);
					builder.Append("definition", GetCompiledDefinition());
				}
				builder.Append("md5", GetMD5());
				builder.Append(eJSONUserSharing.Permission, GetPermission(0, true));
				builder.Append(eJSONUserSharing.Resharing, GetResharingPermission(0, true));
				builder.CloseObject();
				return builder.ToString();
			}
			public string ToJSON() {
				return ToJSON(false);
			}
			#endregion
			#region <IDbSharable>
			/// <summary>
			/// These forward to the base overloads with the same fixed arguments 0 and true used by
			/// the permission checks above.
			/// </summary>
			public IUserSharingCollection GetSharings() {
				return GetSharings(0, true);
			}
			public bool SaveSharing(IUserSharingBaseCollection collection) {
				return SaveSharing(collection, 0, true);
			}
			public bool DeleteSharing(IUserSharingBaseCollection collection) {
				return DeleteSharing(collection, 0, true);
			}
			#endregion
		}
		#endregion
	}

}
