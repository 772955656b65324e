using System;
using System.Data;
using System.Xml;
using System.Text;
using System.IO;
using System.Web;
using System.Collections;
using System.Text.RegularExpressions;
using dotless.Core;
using dotless.Core.configuration;
using EvnoTec;
using MelveZo;
using TelneNo;
using LorreLio;
using Group = LorreLio.Group;

namespace EvnoTec
{
	public sealed class eJSONStylesheet
	{
		public const string STYLESHEET = "stylesheet";
		public const string ROOT_CLASS_NAME = "root";
	}



	/// <summary> 
	/// Defines the style of a table cell
	/// </summary>
	public sealed class TabStyleFactory
	{
		public const Int32 DEFAULT_STYLE_ID			= 1;
		
		public const String XML_STYLE				= "Style";


		#region constructors
		/// <summary>
		/// Gets a collection of tab styles which belong to the given user
		/// </summary>
		/// <param name="MyUser">specifies a user</param>
		public static ITabStyleCollection GetCollection(User MyUser)
		{
			return new TabStyleCollection(MyUser);
		}
		/// <summary>
		/// Gets a collection of tab styles which belong to the given group
		/// </summary>
		/// <param name="MyGroup">specifies a group</param>
		public static ITabStyleCollection GetCollection(Group MyGroup)
		{
			return new TabStyleCollection(MyGroup);
		}
		/// <summary>
		/// Creates a new instance of TabStyle
		/// </summary>
		public static ITabStyle GetTabStyle()
		{
			return new TabStyle();
		}
		/// <summary>
		/// Creates a new instance of TabStyle with a specified id
		/// </summary>
		/// <param name="TabStyleId">specifies the id of the new tab style</param>
		public static ITabStyle GetTabStyle(Int32 TabStyleId)
		{
			return new TabStyle(TabStyleId);
		}
		/// <summary>
		/// Creates a new instance of TabStyle with a specified id
		/// </summary>
		/// <param name="Node">specifies the xml node, which contains the tab style information</param>
		/// <param name="LoadingType">specifies the type for loading the tab style information</param>
		public static ITabStyle GetTabStyle(XmlNode Node, Analysis.UserData.ePortfolioItemLoadingType LoadingType)
		{
			return new TabStyle(Node, LoadingType);
		}
		/// <summary>
		/// Creates a new instance of TabStyle initialized with a given DbObject
		/// </summary>
		public static ITabStyle GetTabStyle(DbObjectComposite DbObject)
		{
			return new TabStyle(DbObject);
		}
		#endregion


		/// <summary>
		/// Defines a collection of tab styles buildable from database
		/// </summary>
		private class TabStyleCollection : BasicListBase<ITabStyle>, ITabStyleCollection, IJSONTransformableVerbosable
		{
			#region constructors
			public TabStyleCollection(User MyUser)
			{
				// The user overload also loads virtual styles registered for AV_TabStyles; the
				// group overload loads only database rows.
				String SQLQuery	= DbObjectCollectionBase.GetSQLString("AV_TabStyles", "TabStyleId", "TabStyleName", MyUser);
				InitCollection(SQLQuery, true);
			}
			public TabStyleCollection(Group MyGroup)
			{
				String SQLQuery	= DbObjectCollectionBase.GetSQLString("AV_TabStyles", "TabStyleId", "TabStyleName", MyGroup);
				InitCollection(SQLQuery, false);
			}
			/// <summary>
			/// Initializes the collection according to a specified SQL query
			/// </summary>
			private void InitCollection(String SQLQuery, Boolean LoadVirtual)
			{
				Query	MyQuery			= QueryFactory.GetQuery();
				// The schema is read once before the reader opens so every row is wrapped with the
				// same column layout.
				DataTable SchemaTable	= MyQuery.GetSchemaTable("AV_TabStyles");
				IDataReader Reader		= MyQuery.GetReader(SQLQuery);

				while (Reader != null && Reader.Read())
				{
					// Each row becomes a style from its data only; no definition upgrade runs
					// here, unlike styles built from an id.
					this.Add(new TabStyle(new DbObjectComposite("AV_TabStyles", "TabStyleId", "TabStyleName", SchemaTable, Reader)));
				}
				if (Reader != null)
					Reader.Close();

				// Virtual styles are rebuilt from their id, which reloads them from the database
				// and runs the definition upgrade for each one.
				if(LoadVirtual)
				{
					IVirtualObjectCollection MyCollection	= VirtualObjectFactory.GetCollection("AV_TabStyles");
					foreach(IVirtualObject VirtualObject in MyCollection)
					{
						this.Add(new TabStyle(VirtualObject.Id));
					}
				}
			}




			#region IJSONTransformable Members

			public string ToJSON(bool verbose)
			{
				JSONBuilder builder = new JSONBuilder();
				// Each style adds its own JSON object to the builder, in collection order:
				// database rows sorted by name, then virtual styles.
				foreach (ITabStyle style in this)
				{
					builder.Append(style.ToJSON(verbose));
				}

				return builder.ToString();
			}

			public string ToJSON()
			{
				return this.ToJSON(false);
			}
			#endregion

			#endregion

		}//End of class TabStyleCollection




		/// <summary> 
		/// Defines the style of a table cell
		/// </summary>
		private class TabStyle : DbObjectBase, ITabStyle
		{
			#region constants
			private const String XML_ID			= "ID";
			private const String XML_NAME		= "Name";
			private const String XML_VERSION	= "Version";
			#endregion

			#region fields
			private ICSSParser m_MyCSSParser;
			private String m_strFileName		= String.Empty;
			private String m_strDirectoryPath	= String.Empty;
			#endregion

			#region constructors
			public TabStyle()
			{
				this.Init("AV_TabStyles", "TabStyleId", "TabStyleName");
				// A new style starts at version 210, so UpdateDefinition neither appends a rule
				// nor saves it.
				this.m_MyDbObject[XML_VERSION].Value = 210;
			}
			/// <summary>
			/// Creates a new instance of TabStyle with a specified id
			/// </summary>
			/// <param name="TabStyleId">specifies the id of the tab style in the database</param>
			public TabStyle(Int32 TabStyleId)
			{
				this.Init("AV_TabStyles", "TabStyleId", "TabStyleName", TabStyleId);
				// Parsing and upgrading happen right after loading; an old definition may be
				// rewritten and saved here.
				this.ReloadStyles();
			}
			/// <summary>
			/// Creates a new instance of TabStyle, with informations stored in a given DbObject
			/// </summary>
			public TabStyle(DbObjectComposite DBObject)
			{
				this.Init(DBObject);
			}
			/// <summary>
			/// Creates a new instance of TabStyle with a specified id
			/// </summary>
			/// <param name="Node">specifies the xml node, which contains the tab style information</param>
			/// <param name="LoadingType">specifies the type for loading the tab style information</param>
			public TabStyle(XmlNode Node, Analysis.UserData.ePortfolioItemLoadingType LoadingType)
			{
				// Init runs before the tag check so that a rejected node still leaves an
				// initialized object carrying the error.
				this.Init("AV_TabStyles", "TabStyleId", "TabStyleName");
				if(Node.Name != XML_STYLE)
				{
					this.m_MyLastException = new Exception("Incorrect tag name of tab style");
					return;
				}

				XmlAttributeCollection Attributes	= Node.Attributes;
				Int32 TabStyleId					= Converter.GetXmlValue(0, Attributes[XML_ID]);
				// A node with no id or an empty body falls back to the default style (id 1),
				// loaded dynamically.
				if(TabStyleId == 0 || Node.InnerText.Length == 0)
				{
					LoadingType						= Analysis.UserData.ePortfolioItemLoadingType.Dynamic;
					TabStyleId						= 1;
				}

				// Loads the stored row for this id; this fills Id, IsDeleted and the stored
				// definition compared below.
				this.Init("AV_TabStyles", "TabStyleId", "TabStyleName", TabStyleId);

				//First customer can browse his form, we just need to reload informations from database 
				if(LoadingType == Analysis.UserData.ePortfolioItemLoadingType.Dynamic && Id != 0 && this.IsDeleted == false) return;

				Boolean SaveItem					= false;
				this.m_MyDbObject["TabStyleId"].Value	= TabStyleId;
				this.m_MyDbObject["TabStyleName"].Value	= Converter.GetXmlValue(String.Empty, Attributes[XML_NAME]);
				if(this.m_MyDbObject["Definition"].ValueAsString != Node.InnerText)
				{
					this.m_MyDbObject["Definition"].Value	= Node.InnerText;
					SaveItem							= true;
				}

				// A node without a Version attribute is treated as version 201, which is below 210
				// and so gets upgraded on reload.
				this.m_MyDbObject[XML_VERSION].Value	= Converter.GetXmlValue(201, Attributes[XML_VERSION]);
				// A deleted row is always saved anew, even when its definition matches the node.
				if(this.IsDeleted == true) SaveItem	= true;

				if(SaveItem == true)
				{
					// The id is cleared before saving so the imported style is stored as a new row
					// instead of overwriting the matched one.
					this.m_MyDbObject["TabStyleId"].Value	= 0;
					this.SaveTemporary();
				}
				// Reload runs after any save so the parser and the version upgrade work on the
				// definition now held.
				this.ReloadStyles();
			}
			#endregion

			#region properties
			/// <summary>
			/// Gets the content of the tab style definition
			/// </summary>
			public String Definition
			{
				get{return this.m_MyDbObject["Definition"].ValueAsString;}
				set{this.m_MyDbObject["Definition"].Value = value;}
			}
			public int Version
			{
				get { return this.m_MyDbObject[XML_VERSION].ValueAsInt; }
			}
			/// <summary>
			/// Generates a list of object linked to tab style parts
			/// </summary>
			public void ReloadStyles()
			{
				this.m_MyCSSParser	= new CSSParser(Definition);
				this.UpdateDefinition();
			}
			/// <summary>
			/// Gets the collection of the CSSSelector parsed from the tab style
			/// </summary>
			public ICSSParser Styles
			{
				get{return this.m_MyCSSParser;}
				set{this.m_MyCSSParser = value;}
			}
			/// <summary>
			/// Gets or sets the filename of the tab style in the cache directory
			/// </summary>
			public String FileName
			{
				get{return this.m_strFileName;}
				set{this.m_strFileName = value;}
			}
			/// <summary>
			/// Gets or sets the directory of the tab style in the cache directory
			/// </summary>
			public String DirectoryPath
			{
				get{return this.m_strDirectoryPath;}
				set{this.m_strDirectoryPath = value;}
			}
			#endregion

			#region methodes
			/// <summary>
			/// Keeps only ASCII letters, digits, underscore and hyphen, then lowercases; for
			/// example "My Style #2" gives "mystyle2". An empty name gives an empty string.
			/// </summary>
			public string GetCleanName()
			{
				String CleanName		= String.Empty;
				Regex RX				= new Regex(@"([a-zA-Z0-9_-])");
				MatchCollection MC		= RX.Matches(this.Name);
				foreach (Match MyMatch in MC)
				{
					foreach(Capture MyCapture in MyMatch.Captures)
					{
						CleanName		+= MyCapture.Value;
					}
				}
				return CleanName.ToLower().Trim();
			}
			
			private string GetLessDefinition()
			{
				string sDefinition = Definition;
				// Version 300 and later definitions are already LESS and are returned unchanged.
				if (Version >= 300)
					return sDefinition;

				// Maps old class names, as regex alternatives, to the class names used from
				// version 300; each key is a regex group.
				Hashtable newsClasses = new Hashtable();
				newsClasses.Add("(brdtable|btbl)", "border-table");
				newsClasses.Add("(brdnonehorz|bnonex)", "no-horiz-border");
				newsClasses.Add("(brdnonevert|bnoney)", "no-vert-border");
				newsClasses.Add("(brdcalculationhorz|bcalcx)", "border-calc-row");
				newsClasses.Add("(brdcalculationvert|bcalcy)", "border-calc-col");
				newsClasses.Add("(brdresponsehorz|brspx)", "border-resp-row");
				newsClasses.Add("(brdresponsevert|brspy)", "border-resp-col");
				newsClasses.Add("(brdedgevert|brspz)", "border-resp-edge");
				newsClasses.Add("(brdquestionhorz|bqnx|bqnz)", "border-quest-row");
				newsClasses.Add("(brdquestionvert|bqny)", "border-quest-col");
				newsClasses.Add("(brdcaptionhorz|bcapx)", "border-caption-row");
				newsClasses.Add("(brdcaptionvert|bcapy)", "border-caption-col");
				newsClasses.Add("(brdinsidehorz|brdinsidehorzin|brdinsidehorzout|binx)", "border-inside-row");
				newsClasses.Add("(brdinsidevert|brdinsidevertin|brdinsidevertout|biny)", "border-inside-col");
				newsClasses.Add("(brdoutsidevert|brdoutsiderightvertin|brdoutsiderightvertout|bouty)", "border-last-col");
				newsClasses.Add("(brdoutsidehorz|brdoutsidebottomhorzin|brdoutsidebottomhorzout|boutx)", "border-last-row");
				newsClasses.Add("(title)", "first-cell");
				newsClasses.Add("(calculationcaptioninrow|calcx)", "calc-row");
				newsClasses.Add("(calculationcaptionincol|calcy)", "calc-col");
				newsClasses.Add("(questioncaptioninrow|qnx)", "quest-row");
				newsClasses.Add("(questioncaptionincol|qny)", "quest-col");
				newsClasses.Add("(questioncaptioninedge|qnz)", "quest-edge");
				newsClasses.Add("(responsecaptioninrow|rspx)", "resp-row");
				newsClasses.Add("(responsecaptionincol|rspy)", "resp-col");
				newsClasses.Add("(responsecaptioninedge|rspz)", "resp-edge");
				newsClasses.Add("(totalcaptioninrow|totx)", "total-row");
				newsClasses.Add("(totalcaptionincol|toty)", "total-col");
				newsClasses.Add("(totalcaptioninedge|totz)", "total-edge");

				//new pseudo classes
				newsClasses.Add("(totalcaptioninquestion|totq)", "total-quest");
				newsClasses.Add("(result|nbr)", "number");
				newsClasses.Add("(responseorderincol|rspordery)", "resp-order-col");

				String sPattern;
				Regex rex;
				// Hashtable order is not fixed, so no replacement may depend on another having run
				// first.
				foreach(String oldCssClassName in newsClasses.Keys)
				{
					// Only a class name directly followed by optional whitespace and "{" is
					// renamed, so ".bnonex {" becomes ".no-horiz-border{" while selectors with
					// more text before the brace stay as they are.
					sPattern = "\\." + oldCssClassName + "\\s*{";
					rex = new Regex(sPattern, RegexOptions.IgnoreCase|RegexOptions.Multiline);
					sDefinition = rex.Replace(sDefinition, "."+ newsClasses[oldCssClassName].ToString() +"{");
				}

				//This horrible piece of code parses the border property of the table class
				//to get the default border
				Regex oTableClass = new Regex(@"\.border-table\s*{border\s*:\s*(.*?);\s*}", RegexOptions.IgnoreCase);
				Match m = oTableClass.Match(sDefinition);
				string sBorderProperty = "3px solid #000000";
				// The default border stays when the definition has no border-table rule.
				if (m.Success)
				{
					sBorderProperty = m.Groups[1].Value;
				}
				
				StringBuilder sb = new StringBuilder();
				// All rules are nested inside one root selector; "##root##" is swapped for the
				// clean name before LESS compiling.
				sb.Append("table.askiatable.##root##  {");
				sb.Append("table-layout:fixed;");
				sb.Append("border:" + sBorderProperty + ";");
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

				sb.Append(sDefinition);
				sb.Append("}");
				// The whole result is lowercased, so mixed-case class names and values in old
				// definitions end up lowercase.
				return sb.ToString().ToLowerInvariant();
			}

			/// <summary>
			/// retrieve the compiled (less) stylesheet
			/// </summary>
			public string GetCompiledDefinition(bool useLess = false)
			{
				String Stylesheet = Definition;

				// Pre-300 definitions are returned as raw CSS unless useLess asks for the
				// converted, compiled form.
				if (Version >= 300 || useLess == true)
				{
					Stylesheet = GetLessDefinition();
					// With an empty clean name the root selector becomes "table.askiatable." and
					// may fail to compile.
					Stylesheet = Stylesheet.Replace("##root##", this.GetCleanName());

					DotlessConfiguration configuration = new DotlessConfiguration();
					configuration.MinifyOutput = true;

					// Output is minified; parse errors come from dotless.
					Stylesheet = Less.Parse(Stylesheet, configuration);
				}

				return Stylesheet;
			}
			/// <summary>
			/// Generates a physical css file, which defines the tab style
			/// </summary>
			/// <returns>Returns true if the file is generated, otherwise returns false</returns>
			public Boolean Generate()
			{
				return this.Generate(String.Empty);
			}
			/// <summary>
			/// Generates a physical css file, which defines the tab style
			/// </summary>
			/// <returns>Returns true if the file is generated, otherwise returns false</returns>
			public Boolean Generate(String DirectoryPath)
			{
				return this.Generate(DirectoryPath, String.Empty);
			}

			/// <summary>
			/// Generates a physical css file, which defines the tab style
			/// </summary>
			/// <returns>Returns true if the file is generated, otherwise returns false</returns>
			public Boolean Generate(String DirectoryPath, String FileName)
			{
				if(DirectoryPath != String.Empty) this.m_strDirectoryPath = DirectoryPath;

				// Directory and file name are kept on the instance, so a later call without
				// arguments writes to the same place.
				if(this.m_strDirectoryPath == String.Empty) this.m_strDirectoryPath = AppContext.GetTempDirectory();
				if(Directory.Exists(this.m_strDirectoryPath) == false)
				{
					this.m_MyLastException = new Exception("Could not found the directory '" + this.m_strDirectoryPath + "' to generate the css file.");
					return false;
				}

				String RootCSSClass		= GetCleanName();
				if(FileName != String.Empty) this.m_strFileName = FileName;
				// The update date is part of the default name, so an edited style gets a new file
				// while an unchanged one reuses its cache.
				if(this.m_strFileName == String.Empty)this.m_strFileName	= RootCSSClass + "_" + UpdateDate.ToString().Replace(",","").Replace(".",String.Empty) + ".css";
				// Paths are joined by plain concatenation, so the directory must end with a
				// separator. An existing file is never rewritten.
				if(File.Exists(this.m_strDirectoryPath + this.m_strFileName)) return true;

				String Stylesheet		= this.GetCompiledDefinition();
				StreamWriter MyStream	= new StreamWriter(this.m_strDirectoryPath + this.m_strFileName, false);
				MyStream.Write(Stylesheet);
				MyStream.Close();
				return true;
			}
			
			
			
			/// <summary>
			/// Updates the content tab style according to app version
			/// </summary>
			private void UpdateDefinition()
			{

				//1/ if the version of the property is 210 then ok
				//Version 210
				if(this.Version == 210) return;
				
				//2/ if the version is inf to 210 then add class totQ at the end of definition
				//Version 200 (default)
				if(this.Version < 210)
				{
					//Compatibility with version 2.1.0 add new compiled offset: totQ
					if(m_MyCSSParser == null) m_MyCSSParser = new CSSParser(this.Definition);
					// The totQ rule is copied from totX; if the definition lacks a totX rule this
					// lookup depends on the parser's behaviour for a missing key.
					if(m_MyCSSParser.Contains("totQ") == false)
					{
						ICSSSelector Selector	= m_MyCSSParser["totX"];
						String RuleToAdd		= ".totQ {" + Selector.GetInitialDefinition() + "}";
						// The appended rule is not saved by itself; step 3 saves it together with
						// the version change.
						this.m_MyDbObject["Definition"].ValueAsString	+= RuleToAdd;
					}
				}

				//3/ if the version is neither 210 nor 300 define it to 210
				if(this.Version != 210 && this.Version != 300)

				{
					this.m_MyCSSParser				= new CSSParser(this.Definition);
					this.m_MyDbObject[XML_VERSION].Value	= 210;
					this.Save();
				}
			}

			
			
			/// <summary>
			/// Checks if the current instance can be deleted from database
			/// </summary>
			protected override Boolean CanDelete()
			{
				// Id 1 is the default style that XML import falls back to, so it must stay in the
				// database.
				if(this.Id == 1)
				{
					this.m_MyLastException = new Exception("Cannot remove the default style");
					return false;
				}
				return true;
			}
			

			#region IJSONTransformable Members

			public string ToXml()
			{
				StringBuilder xml	= new StringBuilder();
				xml.Append("<" + XML_STYLE);
				// Id, name and version are written as attributes that the XML constructor reads
				// back; the body is HTML-encoded.
				xml.Append(Converter.GetXmlAttribute(XML_ID, this.Id));
				xml.Append(Converter.GetXmlAttribute(XML_NAME, this.Name));
				xml.Append(Converter.GetXmlAttribute(XML_VERSION, this.Version));
				xml.Append(">");
				xml.Append(Converter.HTMLEncode(this.Definition));
				xml.Append("</" + XML_STYLE + ">");
				return xml.ToString();
			}
			#endregion



			public string ToJSON(bool verbose)
			{
				JSONBuilder json = new JSONBuilder();
				json.OpenObject();
				json.Append("id", this.Id);
				json.Append("name", this.Name);
				if (verbose)
				{
					json.Append(eJSONStylesheet.ROOT_CLASS_NAME, this.GetCleanName());
					// The verbose form always compiles through LESS, whatever the version, and
					// adds the root class name used in the CSS.
					json.Append("definition", this.GetCompiledDefinition(true));
				}
				// The MD5 is included even in the short form so clients can detect a changed
				// style.
				json.Append("md5", this.GetMD5());
				json.CloseObject();
				return json.ToString();
			}

			public string ToJSON()
			{
				return this.ToJSON(false);
			}
		}//End of class TabStyle
		#endregion
	}//End of class TabStyleFactory
}
