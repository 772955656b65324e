/*
 * Loads, edits and writes back chart templates held in the AV_ChartTemplates table, and exposes
 * them only through interfaces built by a static factory. A template record keeps its type in
 * Source, its engine in SourceEngine, its image format in ImageFormat and a single Definition
 * text. That text holds chartRoot XML for GUI templates, an AJAX string for JAVASCRIPT charts, or
 * an encoded template file for custom templates. GUI XML is parsed top-down into a tree: the
 * definition holds axes, fill effects, a legend and an annotation, which in turn hold fonts and
 * lines. Each node's ToXml rebuilds its element, and the template copies that text back into
 * Definition before saving or exporting.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using MelveZo;
using TelneNo;
using LorreLio;

using Analysis.UserData;

namespace DranoRo
{
	/// <summary>
	/// Static entry point. Every concrete template and chart-part class is a private nested type,
	/// so callers only ever see the interfaces returned by these methods.
	/// </summary>
	public sealed class ChartTemplateFactory
	{
		#region Constantes

		/// <summary>
		/// Id given to the "No chart" placeholder; it is also the id a template is reset to before
		/// a changed import is saved as a temporary copy.
		/// </summary>
		public const int NO_CHART = 0;

		/// <summary>
		/// Element name that the XML-loading ChartTemplate constructor requires and that
		/// ChartTemplate.ToXml writes as its wrapper.
		/// </summary>
		public const string XML_CHART_TEMPLATE	=	"ChartTemplate";

		private const string XML_ID				=	"ID";

		/// <summary>
		/// Used both as an XML attribute name and as the record's name column, so renaming it
		/// changes both at once.
		/// </summary>
		private const string XML_NAME			=	"Name";

		private const string XML_TEMPLATE_TYPE	=	"TemplateType";

		private const string XML_CHART_ENGINE	=	"ChartEngine";

		/// <summary>
		/// Like XML_NAME, this string is both the export attribute and the record field that
		/// ChartTemplate.ImageFormat reads and writes.
		/// </summary>
		private const string XML_IMAGE_FORMAT	=	"ImageFormat";

		#endregion

		#region Classes utilitaires

		/// <summary>
		/// Short element and attribute names of the chartRoot definition format. Several constants
		/// share one string, such as "id", "isV", "t" and "cr". These stay distinct only because
		/// each is looked up on a different element.
		/// </summary>
		private sealed class eXmlChartDef
		{
			public const string NAME_CHART_ROOT			=	"chartRoot";

			public const string NAME_TYPE				=	"chartType";

			public const string NAME_AXIS_ROOT			=	"chartAxis";
			public const string NAME_AXIS_CHILD			=	"axis";

			public const string NAME_SERIES_ROOT		=	"chartSeries";
			public const string NAME_FILL_EFFECT		=	"fxItem";

			public const string NAME_LEGEND				=	"chartLegend";

			public const string NAME_ANNOTATION			=	"chartAnnot";

			public const string NAME_FONT				=	"font";

			public const string NAME_LINE				=	"brd";
		
			public const string NAME_TOOLTIP			=	"chartTooltip";


			/// <summary>
			/// Version attribute. Only ChartFillEffect.ToXml writes it, and no parser in this file
			/// reads it back.
			/// </summary>
			public const string ATT_VERSION						=	"v";

			public const string ATT_CHART_TYPE					=	"t";
			public const string ATT_CHART_STYLE					=	"s";
			public const string ATT_IS_STACK					=	"isSt";
			public const string ATT_STACK_STYLE					=	"stSt";
			public const string ATT_IS_3D						=	"is3D";

			public const string ATT_AXIS_ID						=	"id";
			public const string ATT_AXIS_TITLE					=	"t";
			public const string ATT_AXIS_COLOR					=	"stC";
			public const string ATT_AXIS_SIZE					=	"stS";
			public const string ATT_AXIS_IS_GRADUATION			=	"isV";
			public const string ATT_AXIS_AUTO_SCALE				=	"isAS";
			public const string ATT_AXIS_SCALE_MIN				=	"miS";
			public const string ATT_AXIS_SCALE_MAX				=	"maS";
			public const string ATT_AXIS_MAX_OF_UNITS			=	"maT";
			public const string ATT_AXIS_MAX_OF_SUB_UNITS		=	"miT";
			public const string ATT_AXIS_IS_VISIBLE				=	"isV";

			public const string ATT_FONT_ID						=	"id";
			public const string ATT_FONT_NAME					=	"fF";
			public const string ATT_FONT_SIZE					=	"fSz";
			public const string ATT_FONT_COLOR					=	"fC";
			public const string ATT_FONT_BOLD					=	"fB";
			public const string ATT_FONT_ITALIC					=	"fI";
			public const string ATT_FONT_UNDERLINE				=	"fU";
			public const string ATT_FONT_ALIGN					=	"fAl";

			public const string ATT_LINE_ID						=	"id";
			public const string ATT_LINE_TYPE					=	"st";
			public const string ATT_LINE_SIZE					=	"sz";
			public const string ATT_LINE_COLOR					=	"cr";

			public const string ATT_FILL_ID						=	"id";
			public const string ATT_FILL_TYPE					=	"tp";
			public const string ATT_FILL_COLOR					=	"cr";
			public const string ATT_FILL_GRADIENT_STYLE			=	"grT";
			public const string ATT_FILL_GRADIENT_VARIANT		=	"grV";
			public const string ATT_FILL_BEGIN_COLOR			=	"bCr";
			public const string ATT_FILL_END_COLOR				=	"eCr";
			public const string ATT_FILL_ADVANCED_GRADIENT_ID	=	"pGr";
			public const string ATT_FILL_TRANSPARENCY			=	"tranp";

			public const string ATT_LEGEND_VISIBLE				=	"isV";
			public const string ATT_LEGEND_DATA_FORMAT			=	"lgDT";
			public const string ATT_LEGEND_IS_SHADOW_ON_BACKGROUND =	"isShBps";
			public const string ATT_LEGEND_HEADER				=	"h";
			public const string ATT_LEGEND_FOOTER				=	"f";

			public const string ATT_ANNOTATION_VISIBLE			=	"isV";
			public const string ATT_ANNOTATION_DATA_FORMAT		=	"anDT";
			public const string ATT_ANNOTATION_STYLE			=	"anT";

			public const string ATT_TOOLTIP_VISIBLE				=	"isV";
			public const string ATT_TOOLTIP_HEADER				=	"h";
			public const string ATT_TOOLTIP_SERIES				=	"s";
			public const string ATT_TOOLTIP_AXIS				=	"a";
			public const string ATT_TOOLTIP_DATATYPE			=	"dt";
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Builds a collection for the engine set in AppSettings; which rows are selected is left
		/// to DbObjectCollectionBase.GetSQLString for this user.
		/// </summary>
		public static IChartTemplateCollection GetChartTemplateCollection(User MyUser)
		{
			return new ChartTemplateCollection(MyUser);
		}

		/// <summary>
		/// Builds a collection restricted to one engine and to rows not flagged as deleted, without
		/// consulting AppSettings.
		/// </summary>
		public static IChartTemplateCollection GetChartTemplateCollection(User user, eChartEngine engine)
		{
			return new ChartTemplateCollection(user, engine);
		}

		/// <summary>
		/// Returns a fresh placeholder on each call; its persistence methods all report false, so
		/// it can be listed but never saved.
		/// </summary>
		public static IChartTemplate GetNoChart()
		{
			return new NoChartTemplate();
		}

		public static IChartTemplate GetChartTemplate()
		{
			return new ChartTemplate();
		}

		/// <summary>
		/// Builds an unsaved GUI template from a built-in definition. That XML holds one chartType,
		/// an X and a Y axis, five fxItem series effects, a legend and an annotation. Every
		/// attribute the stricter parsers below read with GetNamedItem is present in it.
		/// </summary>
		public static IChartTemplate GetDefaultTemplate()
		{
			string strDefaultTemplateXml = "<chartRoot v=\"1.0.0\"><chartType t=\"0\" s=\"0\" isSt=\"0\" stSt=\"0\" is3D=\"0\"  v=\"1.0.0\"/><chartAxis v=\"1.0.0\"><axis id=\"X\" t=\"\" stC=\"#000000\" stS=\"0.00\" isV=\"1\" isAS=\"1\" miS=\"0\" maS=\"100\" maT=\"5\" miT=\"1\"><font id=\"tFX\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><font id=\"vFX\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><brd id=\"xMaLine\" sz=\"1\" st=\"0\" cr=\"#000000\" v=\"1.0.0\"/><brd id=\"xMiLine\" sz=\"1\" st=\"0\" cr=\"#000000\" v=\"1.0.0\"/></axis><axis id=\"Y\" t=\"\" stC=\"#000000\" stS=\"0.00\" isV=\"1\" isAS=\"1\" miS=\"0\" maS=\"100\" maT=\"15\" miT=\"1\"><font id=\"tFY\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><font id=\"vFY\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><brd id=\"yMaLine\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/><brd id=\"yMiLine\" sz=\"1\" st=\"0\" cr=\"#000000\" v=\"1.0.0\"/></axis></chartAxis><chartSeries v=\"1.0.0\"><fxItem id=\"fx-1\" tp=\"0\" cr=\"#009300\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\"  v=\"1.0.0\"><brd id=\"1\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem><fxItem id=\"fx-2\" tp=\"0\" cr=\"#ffff00\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\"  v=\"1.0.0\"><brd id=\"2\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem><fxItem id=\"fx-3\" tp=\"0\" cr=\"#ff0000\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\"  v=\"1.0.0\"><brd id=\"3\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem><fxItem id=\"fx-4\" tp=\"0\" cr=\"#0000ff\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\"  v=\"1.0.0\"><brd id=\"4\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem><fxItem id=\"fx-5\" tp=\"0\" cr=\"#c0ffff\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\"  v=\"1.0.0\"><brd id=\"5\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem></chartSeries><chartLegend isV=\"1\" lgDT=\"0\" isShBps=\"1\" h=\"\" f=\"\"  v=\"1.0.0\"><font id=\"data\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><font id=\"header\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><font id=\"footer\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><fxItem id=\"Backplane\" tp=\"0\" cr=\"#ffffff\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\" bps=\"0\"  v=\"1.0.0\"><brd id=\"0\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem></chartLegend><chartAnnot isV=\"0\" anT=\"0\" anDT=\"1\"  v=\"1.0.0\"><font id=\"data\" fF=\"Lucida Console\" fSz=\"10\" fB=\"0\" fI=\"0\" fU=\"0\" fC=\"#000000\" fAl=\"0\" v=\"1.0.0\"/><fxItem id=\"Annotation\" tp=\"0\" cr=\"#ffffff\" grT=\"0\" grV=\"1\" bCr=\"#ffffff\" eCr=\"#000000\" pGr=\"1\" tranp=\"0\"  v=\"1.0.0\"><brd id=\"0\" sz=\"1\" st=\"1\" cr=\"#000000\" v=\"1.0.0\"/></fxItem></chartAnnot></chartRoot>";
            XmlDocument xml = new XmlDocument();

            // LoadXml parses the whole literal, so a typo in the string surfaces here as an
            // XmlException on every call.
            xml.LoadXml(strDefaultTemplateXml);

            IChartTemplate template = new ChartTemplate();
           
			// TemplateType is written to the Source field before Definition is assigned.
			// ReloadDefinition and LoadDefinition only treat the parsed tree as the template's
			// content when the type is GUI.
			template.TemplateType = eTemplateType.GUI;
			// The parsed definition is kept in memory only; it reaches the Definition field later
			// through ReloadDefinition during CanSave or ToXml.
			template.Definition = new ChartTemplateGUIDefinition(xml.DocumentElement);

            return template;
		}

		/// <summary>
		/// Creates an unsaved custom JAVASCRIPT template whose Definition field holds the AJAX
		/// string as given. With that engine, LoadDefinition never parses it as XML.
		/// </summary>
		public static IChartTemplate GetChartAJAXTemplate(string AJAXDefinition)
		{
			IChartTemplate template = new ChartTemplate();
			
			template.ChartEngine = eChartEngine.JAVASCRIPT;
			template.TemplateType = eTemplateType.Custom;
			template.AJAXDefinition = AJAXDefinition;

			return template;
		}

		/// <summary>
		/// Looks the template up by id; failures are stored on LastException rather than thrown.
		/// </summary>
		public static IChartTemplate GetChartTemplate(int Id)
		{
			return new ChartTemplate(Id);
		}

		public static IChartTemplate GetChartTemplate(DbObjectComposite DBObject)
		{
			return new ChartTemplate(DBObject);
		}

		/// <summary>
		/// Rebuilds a template from a ChartTemplate element produced by ChartTemplate.ToXml;
		/// LoadingType decides whether the stored record or the XML content wins.
		/// </summary>
		public static IChartTemplate GetChartTemplate(XmlNode XmlDefinition, ePortfolioItemLoadingType LoadingType)
		{
			return new ChartTemplate(XmlDefinition, LoadingType);
		}

		public static IChartLine GetChartLine()
		{
			return new ChartLine();
		}

		/// <summary>
		/// The remaining factory methods wrap the private part constructors so callers can build
		/// single chart parts straight from their XML nodes.
		/// </summary>
		public static IChartAxis GetChartAxis(XmlNode XmlDef, eAxis Location)
		{
			return new ChartAxis(XmlDef, Location);
		}

		public static IChartFillEffectCollection GetFillEffects(XmlNode XmlDef)
		{
			return new ChartFillEffectCollection(XmlDef);
		}

		public static IChartLegend GetLegend(XmlNode XmlDef)
		{
			return new ChartLegend(XmlDef);
		}

		public static IChartAnnotation GetAnnotation(XmlNode XmlDef)
		{
			return new ChartAnnotation(XmlDef);
		}

		#endregion

		#region ChartTemplateCollection class

		/// <summary>
		/// List of templates that always starts with the "No chart" placeholder, followed by
		/// records that pass IsAvailable for the collection's engine.
		/// </summary>
		private class ChartTemplateCollection : BasicListBase<IChartTemplate>,
												IChartTemplateCollection
		{
			#region Attributes

			/// <summary>
			/// Engine used to filter non-GUI templates in IsAvailable; both constructors set it
			/// before LoadCollection runs.
			/// </summary>
			private eChartEngine m_nChartEngine;
			/// <summary>
			/// Field initializers run before the constructor body, so the settings instance is
			/// ready when the first constructor reads ChartEngine.
			/// </summary>
			private AppSettings m_MySettings = AppSettings.GetInstance();

			#endregion

			#region Construction

			public ChartTemplateCollection(User MyUser)
			{
				// The stored setting is converted to int and cast to eChartEngine, so a value
				// outside the enum passes through unchecked.
				m_nChartEngine = (eChartEngine)Converter.ToInt(m_MySettings[AppSettings.eKey.ChartEngine]);
				
				string SQLQuery = DbObjectCollectionBase.GetSQLString(
					"AV_ChartTemplates",
					"ChartTemplateId",
					ChartTemplateFactory.XML_NAME,
					MyUser
					);

				LoadCollection(SQLQuery);
			}

			public ChartTemplateCollection(User user, eChartEngine engine)
			{
                m_nChartEngine = engine;

				// The engine goes into the SQL as its integer value, e.g. an engine whose value is
				// 2 yields "AND SourceEngine=2". Rows come back ordered by ChartTemplateId.
				string SQLQuery = "SELECT * FROM AV_ChartTemplates WHERE isDeleted=0" +
					" AND SourceEngine=" + (int) engine +
                    " ORDER BY ChartTemplateId";

				LoadCollection(SQLQuery);
			}

			#endregion

			#region Private methods

			/// <summary>
			/// Fills the list in a fixed order: placeholder first, then database rows, then virtual
			/// objects. Index 0 is therefore always the NO_CHART entry.
			/// </summary>
			private void LoadCollection(string SQLQuery)
			{
				// Clearing first lets the method rebuild the list from scratch without duplicating
				// entries.
				Clear();
				Add(new NoChartTemplate());
				
				Query MyQuery = QueryFactory.GetQuery();

				// The schema is fetched once and shared by every row's DbObjectComposite instead
				// of being queried per row.
				DataTable objSchemaTable = MyQuery.GetSchemaTable("AV_ChartTemplates");
				IDataReader objReader = MyQuery.GetReader(SQLQuery);

				IChartTemplate template;				

				while (objReader.Read())
				{
					// Each row becomes a template bound to the current reader position, so it must
					// be built before the next Read call moves the reader.
					template = new ChartTemplate(new DbObjectComposite(
						"AV_ChartTemplates",
						"ChartTemplateId",
						XML_NAME,
						objSchemaTable,
						objReader)
						);

					// Rows whose engine does not match are read but dropped here rather than
					// filtered in SQL.
					if (IsAvailable(template))
						Add(template);
				}

				// The reader is closed once the loop finishes; the virtual-object pass afterwards
				// opens no reader of its own here.
				objReader.Close();

				// Look into VirtuaObject collection
				IVirtualObjectCollection externalColl = VirtualObjectFactory.GetCollection("AV_ChartTemplates");

				foreach (IVirtualObject vo in externalColl)
				{
					// Virtual objects give only an id, so each one is loaded through
					// ChartTemplate(int) and passed through the same IsAvailable filter.
					IChartTemplate temp = new ChartTemplate(vo.Id);

					if (IsAvailable(temp)) Add(temp);
				}
			}

			/// <summary>
			/// GUI templates are engine-independent and always kept. Other templates are kept only
			/// when their SourceEngine equals the collection's engine. Example with NEVRON as the
			/// collection engine: a GUI template with DUNDAS is kept, a custom DUNDAS template is
			/// dropped, a custom NEVRON template is kept.
			/// </summary>
			private bool IsAvailable(IChartTemplate Template)
			{
				if (Template.TemplateType == eTemplateType.GUI)
					return true;

				if (m_nChartEngine != Template.ChartEngine)
					return false;

				return true;
			}

			#endregion

			#region IJSONTransformableVerbosable Members

			public string ToJSON()
			{
				return ToJSON(false);
			}

			/// <summary>
			/// Concatenates each element's JSON in list order, so the placeholder's entry always
			/// comes first.
			/// </summary>
			public string ToJSON(bool verbose)
			{
				JSONBuilder builder = new JSONBuilder();

				foreach (IChartTemplate elem in this)
					builder.Append(elem.ToJSON(verbose));

				return builder.ToString();
			}

			#endregion

		}

		#endregion

		#region NoChartTemplate

		[Serializable]
		private class NoChartTemplate : IChartTemplate
		{
			/// <summary>
			/// Id has a private setter, so the placeholder's id can only be fixed here.
			/// </summary>
			public NoChartTemplate() 
			{
				Id = NO_CHART;
				Name = "No chart";
			}

			#region IExceptionnable Members

			private Exception m_LastException = null;

			public Exception LastException
			{
				get { return m_LastException; }
			}
			
			#endregion

			#region IMD5 Members

			/// <summary>
			/// An empty MD5 lets clients tell the placeholder's JSON apart from real templates,
			/// whose md5 comes from GetMD5 on DbObjectBase.
			/// </summary>
			public string GetMD5()
			{
				return "";
			}

			#endregion

			#region IJSONTransformable

			public string ToJSON()
			{
				return ToJSON(false);
			}

			public string ToJSON(bool verbose)
			{
				JSONBuilder builder = new JSONBuilder();

				builder.OpenObject();
				builder.Append("id", Id);
				builder.Append("name", Name);
				builder.Append("md5", GetMD5());
				builder.CloseObject();

				return builder.ToString();
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Returns no XML, so exporting a selection of "No chart" writes nothing to read back.
			/// </summary>
			public string ToXml()
			{
				return "";
			}

			#endregion

			#region IChartTemplate Members

			public int Id
			{
				get;
				private set;
			}

			public string Name
			{
				get;
				set;
			}

            public int ApplyTo
            {
                get;
                set;
            }

			public int CreatedBy
			{
				get;
				private set;
			}

			public double CreationDate
			{
				get;
				private set;
			}

			public int UpdatedBy
			{
				get;
				private set;
			}

			public double UpdateDate
			{
				get;
				private set;
			}

			public bool IsDeleted
			{
				get;
				private set;
			}

			public int DeletedBy
			{
				get;
				private set;
			}

			public double DeletionDate
			{
				get;
				private set;
			}

            public string AJAXDefinition
            {
                get;
                set;
            }

			#endregion

			#region IDbObject Members

			/// <summary>
			/// Save, Delete, Remove and Restore all return false without side effects, so callers
			/// treating false as failure never persist the placeholder.
			/// </summary>
			public bool Save()
			{
				return false;
			}

			public bool Delete()
			{
				return false;
			}

			public bool Remove()
			{
				return false;
			}

			public bool Restore()
			{
				return false;
			}

			#endregion

			/// <summary>
			/// Returns an empty path, and LoadTemplateFile ignores its argument; the placeholder
			/// has no template file.
			/// </summary>
			public string GetTemplateFilePath()
			{
				return "";
			}

			public void LoadTemplateFile(string FilePath)
			{
			}

            /// <summary>
            /// Plain auto-properties, unlike ChartTemplate, where these values live in record
            /// fields; the default Definition is null.
            /// </summary>
            public IChartTemplateGUIDefinition Definition
            {
                get;
                set;
            }

            public eImageFormat ImageFormat
            {
                get;
                set;
            }

            public eTemplateType TemplateType
            {
                get;
                set;
            }

			public eChartEngine ChartEngine
            {
                get;
                set;
            }
        }

		#endregion

		#region ChartTemplate

		/// <summary>
		/// Database-backed template. Source, SourceEngine, ImageFormat and Definition record fields
		/// back its type, engine, format and content. The parsed GUI definition and the decoded
		/// file path are cached in fields.
		/// </summary>
		[Serializable]
		private class ChartTemplate : DbObjectBase,
										IChartTemplate
		{
			#region Attributes

			/// <summary>
			/// Parsed GUI tree cached by the Definition getter or assigned directly; edits to it
			/// reach the record only through ReloadDefinition.
			/// </summary>
			private IChartTemplateGUIDefinition m_MyDefinition;
			/// <summary>
			/// Cache of the decoded template file path; empty means no file has been decoded yet or
			/// the last decode failed.
			/// </summary>
			private string m_Template_FilePath = string.Empty;

			#endregion

			#region Construction

			/// <summary>
			/// Binds a new, unsaved object to AV_ChartTemplates with ChartTemplateId as key and
			/// Name as name column.
			/// </summary>
			public ChartTemplate()
			{
				Init("AV_ChartTemplates", "ChartTemplateId", ChartTemplateFactory.XML_NAME);
			}

			/// <summary>
			/// Binds to the record with this id. A record without a Definition field is reported
			/// through m_MyLastException instead of an exception, so callers must check
			/// LastException.
			/// </summary>
			public ChartTemplate(int TemplateId)
			{
				Init("AV_ChartTemplates", "ChartTemplateId", ChartTemplateFactory.XML_NAME, TemplateId);

				if (m_MyDbObject.ContainsField("Definition") == false)
					m_MyLastException = new Exception("Cannot find the definition of ChartTemplate " + TemplateId);
			}

			/// <summary>
			/// Imports a ChartTemplate element as written by ToXml. Dynamic loading with a live id
			/// keeps the stored definition. Otherwise the XML's values are applied, and any real
			/// difference is saved as a temporary record under id NO_CHART.
			/// </summary>
			public ChartTemplate(XmlNode XmlDefinition, ePortfolioItemLoadingType LoadingType)
			{
				// This first Init gives the object a valid blank state, so the early return on a
				// wrong tag still leaves usable fields.
				Init("AV_ChartTemplates", "ChartTemplateId", ChartTemplateFactory.XML_NAME);

				// Only the exact element name is accepted; anything else sets LastException and
				// skips all further loading.
				if (XmlDefinition.Name != ChartTemplateFactory.XML_CHART_TEMPLATE)
				{
					m_MyLastException =  new Exception("Incorrect tag name");
					return;
				}

				XmlAttributeCollection atts = XmlDefinition.Attributes;

				// A missing ID attribute yields NO_CHART, which also disables the Dynamic branch
				// below.
				int TemplateId = Converter.GetXmlValue(ChartTemplateFactory.NO_CHART, atts[ChartTemplateFactory.XML_ID]);

				// Rebinding with the imported id makes Id, IsDeleted and the record fields below
				// reflect the stored record before they are compared.
				Init("AV_ChartTemplates", "ChartTemplateId", ChartTemplateFactory.XML_NAME, TemplateId);

				// The stored record wins only when loading is Dynamic, the id is real and the
				// record is not deleted; a deleted or unknown template falls through to the XML
				// contents.
				if (LoadingType == ePortfolioItemLoadingType.Dynamic && Id != ChartTemplateFactory.NO_CHART && IsDeleted == false)
				{
					LoadDefinition();
					return;
				}

				bool hasChanged = false;

				// Id and Name are overwritten unconditionally, and a difference in Name alone does
				// not set hasChanged.
				m_MyDbObject["ChartTemplateId"].Value = TemplateId;
				m_MyDbObject[ChartTemplateFactory.XML_NAME].Value = Converter.GetXmlValue(string.Empty, atts[ChartTemplateFactory.XML_NAME]);

				// Compares raw inner XML text, so even whitespace or attribute-order differences
				// count as a change and trigger a temporary save.
				if (m_MyDbObject["Definition"].ValueAsString != XmlDefinition.InnerXml)
				{
					m_MyDbObject["Definition"].Value = XmlDefinition.InnerXml;
					hasChanged = true;
				}

				// Each optional attribute is applied only when present. Example:
				// ChartEngine="DUNDAS" against a stored SourceEngine of NEVRON sets SourceEngine
				// to DUNDAS and marks the template changed.
				if (atts[ChartTemplateFactory.XML_CHART_ENGINE] != null)
				{
					if (m_MyDbObject["SourceEngine"].ValueAsInt != (int)this.GetChartEngine(atts[ChartTemplateFactory.XML_CHART_ENGINE].Value))
					{
						m_MyDbObject["SourceEngine"].Value = (int)this.GetChartEngine(atts[ChartTemplateFactory.XML_CHART_ENGINE].Value);
						hasChanged = true;
					}
				}

				if (atts[ChartTemplateFactory.XML_TEMPLATE_TYPE] != null)
				{
					if (m_MyDbObject["Source"].ValueAsInt != (int)this.GetTemplateType(atts[ChartTemplateFactory.XML_TEMPLATE_TYPE].Value))
					{
						m_MyDbObject["Source"].Value = (int)this.GetTemplateType(atts[ChartTemplateFactory.XML_TEMPLATE_TYPE].Value);
						hasChanged = true;
					}
				}

				if (atts[ChartTemplateFactory.XML_IMAGE_FORMAT] != null)
				{
					if (m_MyDbObject[ChartTemplateFactory.XML_IMAGE_FORMAT].ValueAsInt != (int)this.GetImageFormat(atts[ChartTemplateFactory.XML_IMAGE_FORMAT].Value))
					{
						m_MyDbObject[ChartTemplateFactory.XML_IMAGE_FORMAT].Value = (int)this.GetImageFormat(atts[ChartTemplateFactory.XML_IMAGE_FORMAT].Value);
						hasChanged = true;
					}
				}

				// A changed import is saved through SaveTemporary with its id reset to NO_CHART
				// rather than under the imported id.
				if (hasChanged)
				{
					m_MyDbObject["ChartTemplateId"].Value = ChartTemplateFactory.NO_CHART;
					SaveTemporary();
				}
			}

			/// <summary>
			/// Wraps an already-read row, as LoadCollection does for each reader row.
			/// </summary>
			public ChartTemplate(DbObjectComposite DBObject)
			{
				Init(DBObject);
			}

			#endregion

			#region Private methods
			
			/// <summary>
			/// Copies the in-memory GUI tree back into the Definition field as XML. It does nothing
			/// for non-GUI templates or when the tree was never loaded or set. CanSave and ToXml
			/// call it first so they see current edits.
			/// </summary>
			private void ReloadDefinition()
			{
				if (TemplateType == eTemplateType.GUI && m_MyDefinition != null)
				{
					m_MyDbObject["Definition"].Value = m_MyDefinition.ToXml();
				}
			}

			/// <summary>
			/// Returns true without parsing for custom or JAVASCRIPT templates, so m_MyDefinition
			/// stays null for them and the Definition getter returns null.
			/// </summary>
			private bool LoadDefinition()
			{
				if (TemplateType != eTemplateType.GUI || ChartEngine == eChartEngine.JAVASCRIPT)
					return true; // the definition of JAVASCRIPT charts is an AJAX definition

				return LoadGUIDefinition();
			}

			/// <summary>
			/// Parses the Definition field as chartRoot XML. The guard repeats LoadDefinition's
			/// check because this method refuses custom and JAVASCRIPT content on its own.
			/// </summary>
			private bool LoadGUIDefinition()
			{
				if (TemplateType == eTemplateType.Custom || ChartEngine == eChartEngine.JAVASCRIPT)
				{
					m_MyLastException = new Exception("Cannot load the GUI definition because the template was created with the custom template file");

					return false;
				}

				XmlDocument oXMLDoc = new XmlDocument();

				// Malformed Definition text makes LoadXml throw an XmlException, which is not
				// caught here.
				oXMLDoc.LoadXml(m_MyDbObject["Definition"].ValueAsString);
				
				m_MyDefinition = new ChartTemplateGUIDefinition(oXMLDoc.DocumentElement);
				
				return true;
			}

			/// <summary>
			/// Matches enum names exactly as ToXml writes them; anything else, including numbers or
			/// other casing, falls back to GUI.
			/// </summary>
			private eTemplateType GetTemplateType(string TemplateTypeAsString)
			{
				if (TemplateTypeAsString == eTemplateType.GUI.ToString())
					return eTemplateType.GUI;
				if (TemplateTypeAsString == eTemplateType.Custom.ToString())
					return eTemplateType.Custom;
				return eTemplateType.GUI;
			}

			/// <summary>
			/// Exact, case-sensitive name match as written by ToXml; an unknown name such as "jpeg"
			/// in lower case falls back to Png.
			/// </summary>
			private eImageFormat GetImageFormat(string ImageFormatAsString)
			{
				if (ImageFormatAsString == eImageFormat.Bmp.ToString())
					return eImageFormat.Bmp;
				if (ImageFormatAsString == eImageFormat.Flash.ToString())
					return eImageFormat.Flash;
				if (ImageFormatAsString == eImageFormat.Jpeg.ToString())
					return eImageFormat.Jpeg;
				if (ImageFormatAsString == eImageFormat.Png.ToString())
					return eImageFormat.Png;
				if (ImageFormatAsString == eImageFormat.Svg.ToString())
					return eImageFormat.Svg;
				if (ImageFormatAsString == eImageFormat.Tiff.ToString())
					return eImageFormat.Tiff;
				return eImageFormat.Png;
			}

			/// <summary>
			/// Exact name match for the three engines. Any other string, for example "nevron",
			/// falls back to the engine configured in AppSettings rather than to a fixed value.
			/// </summary>
			private eChartEngine GetChartEngine(string ChartEngineAsString)
			{
				if (ChartEngineAsString == eChartEngine.NEVRON.ToString())
					return eChartEngine.NEVRON;

				if (ChartEngineAsString == eChartEngine.DUNDAS.ToString())
					return eChartEngine.DUNDAS;

				if (ChartEngineAsString == eChartEngine.JAVASCRIPT.ToString())
					return eChartEngine.JAVASCRIPT;

				AppSettings Settings = AppSettings.GetInstance();

				return (eChartEngine)Converter.ToInt(Settings[AppSettings.eKey.ChartEngine]);
			}

			#endregion

			#region IChartTemplate Members

			/// <summary>
			/// Stored as an int in the Source field; setting it also changes which branches of the
			/// definition and file methods apply.
			/// </summary>
			public eTemplateType TemplateType
			{
				get
				{
					return (eTemplateType)m_MyDbObject["Source"].ValueAsInt;
				}
				set
				{
					m_MyDbObject["Source"].Value = (int)value;
				}
			}

			/// <summary>
			/// Lazy accessor. Custom templates return null with LastException set, and JAVASCRIPT
			/// GUI templates return null with no exception. Otherwise the first read parses
			/// Definition once and caches the result. The setter replaces the cache without
			/// touching the record until ReloadDefinition runs.
			/// </summary>
			public IChartTemplateGUIDefinition Definition
			{
				get
				{
					if (TemplateType == eTemplateType.Custom)
					{
						m_MyLastException = new Exception("The template was defined with a custom file");
						return null;
					}

					// Parsing happens only while the cache is empty, so later direct edits to the
					// Definition field do not refresh an already loaded tree.
					if (m_MyDefinition == null)
						LoadDefinition();

					return m_MyDefinition;
				}
				set
				{
					m_MyDefinition = value;
				}
			}

            public eImageFormat ImageFormat
            {
                get
                {
                    return (eImageFormat)m_MyDbObject[ChartTemplateFactory.XML_IMAGE_FORMAT].ValueAsInt;
                }
                set
                {
                    m_MyDbObject[ChartTemplateFactory.XML_IMAGE_FORMAT].Value = (int)value;
                }
            }

            /// <summary>
            /// Stored as an int in SourceEngine; IsAvailable, the file methods and ToJSON all
            /// branch on it.
            /// </summary>
            public eChartEngine ChartEngine
            {
                get {
                    return (eChartEngine)m_MyDbObject["SourceEngine"].ValueAsInt;
                }
                set {
                    m_MyDbObject["SourceEngine"].Value = (int)value;
                }
            }

			#region Custom Template methods

			/// <summary>
			/// Decodes a custom template's stored file into the temp directory once and returns the
			/// cached path. GUI or JAVASCRIPT templates get an empty string and a LastException.
			/// </summary>
			public string GetTemplateFilePath()
			{
				if (TemplateType == eTemplateType.GUI || ChartEngine == eChartEngine.JAVASCRIPT)
				{
					m_MyLastException = new Exception("The template file doesn't exist in GUI mode or JAVASCRIPT chart");

					return string.Empty;
				}

				// Later calls reuse the earlier decode; a NEVRON template decoded once keeps
				// returning the same ".nsv" path until LoadTemplateFile replaces it.
				if (m_Template_FilePath != String.Empty)
					return m_Template_FilePath;

				// Extension depends on the engine: NEVRON gives ".nsv", DUNDAS gives ".xml", and
				// any other engine gets none.
				string strExt = string.Empty;
				if (ChartEngine == eChartEngine.NEVRON)
					strExt = ".nsv";
				if (ChartEngine == eChartEngine.DUNDAS)
					strExt = ".xml";

				m_Template_FilePath = FileIO.GenerateFileName(AppContext.GetTempDirectory(), strExt);
				string strBlob = m_MyDbObject["Definition"].ValueAsString;
				bool IsDecoded = FileIO.DecodeFile(strBlob, m_Template_FilePath);

				// On failure the cache is cleared, so the next call tries decoding again instead
				// of returning a path to a file that was never written.
				if (IsDecoded == false)
				{
					m_Template_FilePath = string.Empty;
					m_MyLastException = new Exception("Cannot decode the chart template '" + Name + "' (" + Id + ") file from the database");
					return string.Empty;
				}

				return m_Template_FilePath;
			}

			/// <summary>
			/// Encodes the file into the Definition field and makes it the cached path. An empty
			/// path stores nothing but still clears the cache, so the next GetTemplateFilePath
			/// decodes the stored content again.
			/// </summary>
			public void LoadTemplateFile(string FilePath)
			{
				m_Template_FilePath = FilePath;

				if (m_Template_FilePath != string.Empty)
				{
					m_MyDbObject["Definition"].Value = FileIO.EncodeFile(m_Template_FilePath);
				}
			}

			#endregion

			#region Override DbObjectBase

			/// <summary>
			/// Runs before every save. It refreshes Definition from the edited tree, then refuses
			/// duplicates and saving beyond the record limit for "Chart", and only then defers to
			/// the base checks.
			/// </summary>
			protected override bool CanSave()
			{
				// Must come first, or the duplicate check and the save itself would see the
				// Definition text from before the latest edits.
				ReloadDefinition();

				if (IsRiskOfDuplicate())
					return false;

				if (IsMaxRecordReached("Chart"))
					return false;

				return base.CanSave();
			}

			#endregion
            #endregion

            #region IXMLTransformable Members

            /// <summary>
            /// Writes the wrapper element read back by the XML constructor. Type, engine and format
            /// go out as enum names, which GetTemplateType, GetChartEngine and GetImageFormat match
            /// exactly.
            /// </summary>
            public string ToXml()
			{
				ReloadDefinition();

				StringBuilder builder = new StringBuilder();

				builder.Append("<" + "ChartTemplate");
				builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XML_ID,				Id));
				builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XML_NAME,				Name));
				builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XML_TEMPLATE_TYPE,	TemplateType.ToString()));
				builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XML_CHART_ENGINE,		ChartEngine.ToString()));
				builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XML_IMAGE_FORMAT,		ImageFormat.ToString()));
				builder.Append(">");
				// The Definition text is inserted as it is: chartRoot XML for GUI templates, the
				// AJAX string or the encoded file otherwise. The constructor reads that content
				// back through InnerXml.
				builder.Append(m_MyDbObject["Definition"].ValueAsString);
				builder.Append("</" +  "ChartTemplate" + ">");

				return builder.ToString();
			}

			#endregion

			#region IJSONTransformable Members

			public string ToJSON()
			{
				return ToJSON(false);
			}

            /// <summary>
            /// Shares the Definition field with the GUI XML and the encoded template file. For a
            /// GUI template with a loaded tree, ReloadDefinition will overwrite whatever was set
            /// here.
            /// </summary>
            public string AJAXDefinition
            {
                get { return m_MyDbObject["Definition"].ValueAsString; }
                set { m_MyDbObject["Definition"].Value = value; }
            }

			/// <summary>
			/// Always writes id, name and md5. The definition is added only in verbose mode and
			/// only for JAVASCRIPT charts, whose Definition holds the AJAX string.
			/// </summary>
			public string ToJSON(bool verbose)
			{
				JSONBuilder builder = new JSONBuilder();

				builder.OpenObject();
				builder.Append("id", Id);
				builder.Append("name", Name);

				if (verbose && this.ChartEngine == eChartEngine.JAVASCRIPT)
				{
					builder.Append("definition", this.AJAXDefinition, false);
				}

				builder.Append("md5", GetMD5());
				builder.CloseObject();

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartTemplateGUIDefinition

		/// <summary>
		/// Root of a parsed chartRoot definition; it holds the chart-type settings and the four
		/// sections read from its children.
		/// </summary>
		[Serializable]
		private class ChartTemplateGUIDefinition : IChartTemplateGUIDefinition
		{
			/// <summary>
			/// Child order does not matter and unknown elements are skipped. A section missing from
			/// the XML leaves its field null, and ToXml later calls ToXml on that field.
			/// </summary>
			public ChartTemplateGUIDefinition(XmlNode XmlDef)
			{
				for (int i=0;i<XmlDef.ChildNodes.Count;i++)
				{
					XmlNode node = XmlDef.ChildNodes[i];

					if (node.Name == eXmlChartDef.NAME_TYPE)
					{
						LoadInnerProperties(node);
					}
					if (node.Name == eXmlChartDef.NAME_AXIS_ROOT)
					{
						m_MyAxisCollection = new ChartAxisCollection(node);
					}
					if (node.Name == eXmlChartDef.NAME_SERIES_ROOT)
					{
						m_MyFillEffectCollection = new ChartFillEffectCollection(node);
					}
					if (node.Name == eXmlChartDef.NAME_LEGEND)
					{
						m_MyLegend = new ChartLegend(node);
					}
					if (node.Name == eXmlChartDef.NAME_ANNOTATION)
					{
						m_MyAnnotation = new ChartAnnotation(node);
					}
				}
			}

			/// <summary>
			/// Reads the chartType attributes; m_nChartType is replaced with whatever the cast
			/// gives, so the Bar initializer only survives when no chartType element exists.
			/// </summary>
			private void LoadInnerProperties(XmlNode XmlNode)
			{
				XmlAttributeCollection atts = XmlNode.Attributes;

				// Integer attributes are cast straight to the enums without range checks, so an
				// unknown number survives as an unnamed enum value.
				m_nChartType = (eChartType)Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_CHART_TYPE]);
				m_nStyle = Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_CHART_STYLE]);
				m_is3DView = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_IS_3D]);
				m_isStack = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_IS_STACK]);
				m_nStackStyle = (eStackStyle)Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_STACK_STYLE]);
			}
			#region Attributes

			private eChartType m_nChartType = eChartType.Bar;
			private int m_nStyle;
			private bool m_isStack;
			private eStackStyle m_nStackStyle;
			private bool m_is3DView;

			private IChartLegend m_MyLegend;
			private IChartAnnotation m_MyAnnotation;
			private IChartAxisCollection m_MyAxisCollection;
			private IChartFillEffectCollection m_MyFillEffectCollection;

			#endregion

			#region IChartTemplateGUIDefinition Members

			public eChartType ChartType
			{
				get
				{
					return m_nChartType;
				}
				set
				{
					m_nChartType = value;
				}
			}

			public bool Is3dView
			{
				get
				{
					return m_is3DView;
				}
				set
				{
					m_is3DView = value;
				}
			}

			public bool IsStack
			{
				get
				{
					return m_isStack;
				}
				set
				{
					m_isStack = value;
				}
			}

			public eStackStyle StackStyle
			{
				get
				{
					return m_nStackStyle;
				}
				set
				{
					m_nStackStyle = value;
				}
			}

			public int Style
			{
				get
				{
					return m_nStyle;
				}
				set
				{
					m_nStyle = value;
				}
			}

			public IChartLegend Legend
			{
				get
				{
					return m_MyLegend;
				}
				set
				{
					m_MyLegend = value;
				}
			}

			public IChartAxisCollection Axis
			{
				get
				{
					return m_MyAxisCollection;
				}
				set
				{
					m_MyAxisCollection = value;
				}
			}

			public IChartFillEffectCollection FillEffects
			{
				get
				{
					return m_MyFillEffectCollection;
				}
				set
				{
					m_MyFillEffectCollection = value;
				}
			}

			public IChartAnnotation Annotation
			{
				get
				{
					return m_MyAnnotation;
				}
				set
				{
					m_MyAnnotation = value;
				}
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Writes the sections in a fixed order: type, axes, series, legend, annotation. That
			/// matches the order of the built-in default, and the constructor accepts any order. No
			/// version attribute is written on chartRoot or chartType.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();
				builder.Append("<chartRoot>");
				builder.Append("<chartType" + Converter.GetXmlAttribute(eXmlChartDef.ATT_CHART_TYPE, (int)ChartType));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_CHART_STYLE, Style));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_IS_STACK, IsStack));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_STACK_STYLE, (int)StackStyle));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_IS_3D, Is3dView));
				builder.Append("/>");
				builder.Append(m_MyAxisCollection.ToXml());
				builder.Append(m_MyFillEffectCollection.ToXml());
				builder.Append(m_MyLegend.ToXml());
				builder.Append(m_MyAnnotation.ToXml());
				builder.Append("</chartRoot>");

				return builder.ToString();
			}
			#endregion
		}

		#endregion

		#region ChartAnnotation class

		/// <summary>
		/// Annotation settings plus one data font and one fill effect. It is also the base class of
		/// ChartLegend, which reuses those two members.
		/// </summary>
		[Serializable]
		private class ChartAnnotation : IChartAnnotation
		{
			/// <summary>
			/// Parameterless constructor used implicitly by ChartLegend, which then fills the
			/// inherited state through the public properties.
			/// </summary>
			public ChartAnnotation()
			{
			}
			public ChartAnnotation(XmlNode XmlDefinition)
			{
				XmlAttributeCollection atts = XmlDefinition.Attributes;

                m_isVisible = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_ANNOTATION_VISIBLE]);
                m_nDataFormat = (eLegendDataType)Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_ANNOTATION_DATA_FORMAT]);
                m_nStyle = (eAnnotationStyle)Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_ANNOTATION_STYLE]);

				// Any font child and any fxItem child are taken without checking their id. With
				// several of one kind, the last one read is kept.
				for (int i=0;i<XmlDefinition.ChildNodes.Count;i++)
				{
					if (XmlDefinition.ChildNodes[i].Name == eXmlChartDef.NAME_FONT)
					{
						m_MyDataFont = new ChartFont(XmlDefinition.ChildNodes[i]);
					}
					if (XmlDefinition.ChildNodes[i].Name == eXmlChartDef.NAME_FILL_EFFECT)
					{
						m_MyChartFillEffects = new ChartFillEffect(XmlDefinition.ChildNodes[i]);
					}
				}
			}

			#region Attributes

			private bool m_isVisible;
			private eLegendDataType m_nDataFormat;
			private IChartFont m_MyDataFont;
			private IChartFillEffect m_MyChartFillEffects;
			private eAnnotationStyle m_nStyle;

			#endregion

			#region IChartAnnotation Members

			public bool IsVisible
			{
				get
				{
					return m_isVisible;
				}
				set
				{
					m_isVisible = value;
				}
			}

			public eLegendDataType DataFormat
			{
				get
				{
					return m_nDataFormat;
				}
				set
				{
					m_nDataFormat = value;
				}
			}

			public IChartFont DataFont
			{
				get
				{
					return m_MyDataFont;
				}
				set
				{
					m_MyDataFont = value;
				}
			}

			public eAnnotationStyle Style
			{
				get
				{
					return m_nStyle;
				}
				set
				{
					m_nStyle = value;
				}
			}

			public IChartFillEffect FillEffect
			{
				get
				{
					return m_MyChartFillEffects;
				}
				set
				{
					m_MyChartFillEffects = value;
				}
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Virtual so ChartLegend can emit its own element. Both the data font and the fill
			/// effect must be set, since each is serialized without a null check.
			/// </summary>
			public virtual string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<chartAnnot");
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_ANNOTATION_VISIBLE, m_isVisible));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_ANNOTATION_STYLE, (int)m_nStyle));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_ANNOTATION_DATA_FORMAT, (int)m_nDataFormat));
				builder.Append(">");
				builder.Append(m_MyDataFont.ToXml());
				builder.Append(m_MyChartFillEffects.ToXml());
				builder.Append("</chartAnnot>");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartLegend class

		/// <summary>
		/// Annotation base extended with header and footer texts, their fonts and the shadow flag.
		/// The data font and fill effect stay on the inherited members.
		/// </summary>
		[Serializable]
		private class ChartLegend : ChartAnnotation,
									IChartLegend
		{
			private const string LEGEND_DATA_FONT = "data";
			private const string LEGEND_HEADER_FONT = "header";
			private const string LEGEND_FOOTER_FONT = "footer";

			/// <summary>
			/// Sets the inherited state through properties because the base fields are private. The
			/// anT style attribute is not read for legends and is not written by ToXml.
			/// </summary>
			public ChartLegend(XmlNode XmlDefinition)
			{
				XmlAttributeCollection atts = XmlDefinition.Attributes;

				IsVisible = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_LEGEND_VISIBLE]);
				DataFormat = (eLegendDataType)Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_LEGEND_DATA_FORMAT]);
				m_strHeader = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_LEGEND_HEADER]);
				m_strFooter = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_LEGEND_FOOTER]);
				m_isShadowBackground = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_LEGEND_IS_SHADOW_ON_BACKGROUND]);

				for (int i=0;i<XmlDefinition.ChildNodes.Count;i++)
				{
					if (XmlDefinition.ChildNodes[i].Name == eXmlChartDef.NAME_FONT)
					{
						// Font children are routed by their id attribute, which must be present;
						// fonts with other ids are ignored, leaving that font field null.
						string strType = XmlDefinition.ChildNodes[i].Attributes.GetNamedItem(eXmlChartDef.ATT_FONT_ID).Value;
						switch(strType)
						{
							case LEGEND_DATA_FONT:
								DataFont = new ChartFont(XmlDefinition.ChildNodes[i]);
								break;
							case LEGEND_HEADER_FONT:
								m_MyHeaderFont = new ChartFont(XmlDefinition.ChildNodes[i]);
								break;
							case LEGEND_FOOTER_FONT:
								m_MyFooterFont = new ChartFont(XmlDefinition.ChildNodes[i]);
								break;
						}
					}
					if (XmlDefinition.ChildNodes[i].Name == eXmlChartDef.NAME_FILL_EFFECT)
					{
						FillEffect = new ChartFillEffect(XmlDefinition.ChildNodes[i]);
					}
				}
			}

			#region Attributes

			private IChartFont m_MyHeaderFont;
			private IChartFont m_MyFooterFont;
			private string m_strHeader = string.Empty;
			private string m_strFooter = string.Empty;
			private bool m_isShadowBackground;

			#endregion

			#region IChartLegend Members

			public string Header
			{
				get
				{
					return m_strHeader;
				}
				set
				{
					m_strHeader = value;
				}
			}

			public IChartFont HeaderFont
			{
				get
				{
					return m_MyHeaderFont;
				}
				set
				{
					m_MyHeaderFont = value;
				}
			}

			public string Footer
			{
				get
				{
					return m_strFooter;
				}
				set
				{
					m_strFooter = value;
				}
			}

			public IChartFont FooterFont
			{
				get
				{
					return m_MyFooterFont;
				}
				set
				{
					m_MyFooterFont = value;
				}
			}

			public bool IsShadowBackground
			{
				get
				{
					return m_isShadowBackground;
				}
				set
				{
					m_isShadowBackground = value;
				}
			}
			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Writes all three fonts and the fill effect. A legend read without a header or footer
			/// font has a null field here, which ToXml dereferences.
			/// </summary>
			public override string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<chartLegend");
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LEGEND_VISIBLE, IsVisible));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LEGEND_DATA_FORMAT, (int)DataFormat));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LEGEND_IS_SHADOW_ON_BACKGROUND, m_isShadowBackground));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LEGEND_HEADER, m_strHeader));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LEGEND_FOOTER, m_strFooter));
				builder.Append(">");
				builder.Append(DataFont.ToXml());
				builder.Append(m_MyHeaderFont.ToXml());
				builder.Append(m_MyFooterFont.ToXml());
				builder.Append(FillEffect.ToXml());
				builder.Append("</chartLegend>");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartAxisCollection class

		/// <summary>
		/// Fixed pair of axes stored in an ArrayList, with X at index 0 and Y at index 1.
		/// </summary>
		[Serializable]
		private class ChartAxisCollection : IChartAxisCollection
		{
			public const string AXIS_X_NAME = "X";
			public const string AXIS_Y_NAME = "Y";

			/// <summary>
			/// Only axis children whose id is exactly "X" or "Y" are used, and a later duplicate
			/// replaces an earlier one. A missing axis leaves a null entry, but the list always
			/// gets both slots, so Count is always 2.
			/// </summary>
			public ChartAxisCollection(XmlNode XmlDefinition)
			{
				IChartAxis axisX = null;
				IChartAxis axisY = null;

				for (int i=0;i<XmlDefinition.ChildNodes.Count;i++)
				{
					if (XmlDefinition.ChildNodes[i].Name != eXmlChartDef.NAME_AXIS_CHILD)
						continue;

					XmlNode childNode = XmlDefinition.ChildNodes[i];

					string id = Converter.GetXmlValue(string.Empty, childNode.Attributes[eXmlChartDef.ATT_AXIS_ID]);

					switch(id)
					{
						case AXIS_X_NAME:
							axisX = new ChartAxis(childNode, eAxis.X);
							break;
						case AXIS_Y_NAME:
							axisY = new ChartAxis(childNode, eAxis.Y);
							break;
					}
				}

				m_arrAxis = new ArrayList();
				m_arrAxis.Add(axisX);
				m_arrAxis.Add(axisY);
			}

			#region Attributes

			private ArrayList m_arrAxis;

			#endregion

			#region IChartAxisCollection Members

			/// <summary>
			/// Indexes by the enum's integer value, so this works only while eAxis.X casts to 0 and
			/// eAxis.Y to 1, matching the insertion order above.
			/// </summary>
			public IChartAxis this[eAxis Location]
			{
				get
				{
					return (IChartAxis) m_arrAxis[(int)Location];
				}
				set
				{
					m_arrAxis[(int)Location] = value;
				}
			}

			public int Count
			{
				get
				{
					return m_arrAxis.Count;
				}
			}
			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Always writes X then Y through the indexer; both axes must be present.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<chartAxis>");
				builder.Append(this[eAxis.X].ToXml());
				builder.Append(this[eAxis.Y].ToXml());
				builder.Append("</chartAxis>");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartAxis class

		/// <summary>
		/// One chart axis: title, the axis line itself, scale bounds and tick counts, plus title
		/// and value fonts and the unit and sub-unit lines from its children.
		/// </summary>
		[Serializable]
		private class ChartAxis : IChartAxis
		{
			private const string AXIS_FONT_TITLE_X = "tFX";
			private const string AXIS_FONT_TITLE_Y = "tFY";
			private const string AXIS_FONT_VALUE_X = "vFX";
			private const string AXIS_FONT_VALUE_Y = "vFY";
			private const string AXIS_LINE_OF_UNITS_X = "xMaLine";
			private const string AXIS_LINE_OF_SUB_UNITS_X = "xMiLine";
			private const string AXIS_LINE_OF_UNITS_Y = "yMaLine";
			private const string AXIS_LINE_OF_SUB_UNITS_Y = "yMiLine";

			/// <summary>
			/// Unlike the lenient reads above it, the scale, graduation and tick attributes are
			/// read through GetNamedItem(...).Value. Each must be present, or the null item throws
			/// NullReferenceException.
			/// </summary>
			public ChartAxis(XmlNode XmlDefinition, eAxis Location)
			{
				m_nLocation = Location;

				XmlAttributeCollection atts = XmlDefinition.Attributes;

				// The axis line is not a brd child. Its color and width come from the stC and stS
				// attributes of the axis element itself, with "#000000" and 0 as fallbacks.
				m_strTitle = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_AXIS_TITLE]);
				// m_MyLine already exists here because field initializers run before the
				// constructor body.
				m_MyLine.HexaColor = Converter.GetXmlValue("#000000", atts[eXmlChartDef.ATT_AXIS_COLOR]);
				m_MyLine.Size = Converter.GetXmlValue(0d, atts[eXmlChartDef.ATT_AXIS_SIZE]);
				m_MyLine.IsVisible = true;
				m_isAutoScale = Converter.ToBoolean(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_AXIS_AUTO_SCALE).Value);
				m_nScaleMin = Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_AXIS_SCALE_MIN).Value);
				m_nScaleMax = Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_AXIS_SCALE_MAX).Value);
				// ATT_AXIS_IS_GRADUATION and ATT_AXIS_IS_VISIBLE are both "isV". ToXml writes
				// the graduation setting there, so the value read back is the graduation.
				m_isGraduation = Converter.ToBoolean(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_AXIS_IS_GRADUATION).Value);
				m_nMaxUnit = Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_AXIS_MAX_OF_UNITS).Value);
				m_nMaxSubUnit = Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_AXIS_MAX_OF_SUB_UNITS).Value);

				for (int i=0;i<XmlDefinition.ChildNodes.Count;i++)
				{					
					XmlNode childNode = XmlDefinition.ChildNodes[i];

					if (childNode.Name == eXmlChartDef.NAME_FONT)
					{
						string strType = childNode.Attributes.GetNamedItem(eXmlChartDef.ATT_FONT_ID).Value;
						// The X and Y ids feed the same field. An axis element's own ids decide
						// its fonts, whichever axis it is, and a later font of the same kind
						// replaces an earlier one.
						switch(strType)
						{
							case AXIS_FONT_TITLE_X:
							case AXIS_FONT_TITLE_Y:
								m_MyTitleFont = new ChartFont(childNode);
								break;
							case AXIS_FONT_VALUE_X:
							case AXIS_FONT_VALUE_Y:
								m_MyGraduationFont = new ChartFont(childNode);
								break;
						}
					}
					if (childNode.Name == eXmlChartDef.NAME_LINE)
					{
						// Lines are routed by id in the same way, and ids outside the four known
						// ones are ignored.
						string strType = childNode.Attributes.GetNamedItem(eXmlChartDef.ATT_LINE_ID).Value;
						switch(strType)
						{
							case AXIS_LINE_OF_UNITS_X:
							case AXIS_LINE_OF_UNITS_Y:
								m_MyUnitLine = new ChartLine(childNode);
								break;
							case AXIS_LINE_OF_SUB_UNITS_X:
							case AXIS_LINE_OF_SUB_UNITS_Y:
								m_MySubUnitLine = new ChartLine(childNode);
								break;
						}
					}
				}
			}

			#region Attributes

			private string m_strTitle = string.Empty;
			private IChartFont m_MyTitleFont;
			private IChartLine m_MyLine = new ChartLine();
			private bool m_isAutoScale;
			private int m_nScaleMin;
			private int m_nScaleMax;
			private bool m_isGraduation;
			private IChartFont m_MyGraduationFont;
			private IChartLine m_MyUnitLine;
			private IChartLine m_MySubUnitLine;
			/// <summary>
			/// This initializer is always overwritten, since the constructor reads maT
			/// unconditionally.
			/// </summary>
			private int m_nMaxUnit = 1;
			private int m_nMaxSubUnit;
			private eAxis m_nLocation;

			#endregion

			#region IChartAxis Membres

			public string Title
			{
				get
				{
					return m_strTitle;
				}
				set
				{
					m_strTitle = value;
				}
			}

			public IChartFont TitleFont
			{
				get
				{
					return m_MyTitleFont;
				}
				set
				{
					m_MyTitleFont = value;
				}
			}

			public IChartLine Line
			{
				get
				{
					return m_MyLine;
				}
				set
				{
					m_MyLine = value;
				}
			}

			public bool IsAutoScale
			{
				get
				{
					return m_isAutoScale;
				}
				set
				{
					m_isAutoScale = value;
				}
			}

			public int ScaleMin
			{
				get
				{
					return m_nScaleMin;
				}
				set
				{
					m_nScaleMin = value;
				}
			}

			public int ScaleMax
			{
				get
				{
					return m_nScaleMax;
				}
				set
				{
					m_nScaleMax = value;
				}
			}

			public bool IsGraduation
			{
				get
				{
					return m_isGraduation;
				}
				set
				{
					m_isGraduation = value;
				}
			}

			public IChartFont GraduationFont
			{
				get
				{
					return m_MyGraduationFont;
				}
				set
				{
					m_MyGraduationFont = value;
				}
			}

			public int MaxOfUnits
			{
				get
				{
					return m_nMaxUnit;
				}
				set
				{
					m_nMaxUnit = value;
				}
			}

			public IChartLine UnitsLine
			{
				get
				{
					return m_MyUnitLine;
				}
				set
				{
					m_MyUnitLine = value;
				}
			}

			public int MaxOfSubUnits
			{
				get
				{
					return m_nMaxSubUnit;
				}
				set
				{
					m_nMaxSubUnit = value;
				}
			}

			public IChartLine SubUnitsLine
			{
				get
				{
					return m_MySubUnitLine;
				}
				set
				{
					m_MySubUnitLine = value;
				}
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Writes the id from m_nLocation, not from the original attribute. The axis line's
			/// color and width go back into stC and stS, and graduation goes into isV. Both fonts
			/// and both lines must be set.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<axis");
				string strId = m_nLocation == eAxis.X ? ChartAxisCollection.AXIS_X_NAME : ChartAxisCollection.AXIS_Y_NAME;
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_ID, strId));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_TITLE, m_strTitle));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_COLOR, m_MyLine.HexaColor));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_SIZE, m_MyLine.Size));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_IS_GRADUATION, m_isGraduation));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_AUTO_SCALE, m_isAutoScale));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_SCALE_MIN, m_nScaleMin));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_SCALE_MAX, m_nScaleMax));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_MAX_OF_UNITS, m_nMaxUnit));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_AXIS_MAX_OF_SUB_UNITS, m_nMaxSubUnit));
				builder.Append(">");
				builder.Append(m_MyTitleFont.ToXml());
				builder.Append(m_MyGraduationFont.ToXml());
				builder.Append(m_MyUnitLine.ToXml());
				builder.Append(m_MySubUnitLine.ToXml());
				builder.Append("</axis>");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartFont class

		/// <summary>
		/// Font description; in XML every attribute is optional and falls back to an empty string,
		/// false or 0.
		/// </summary>
		[Serializable]
		private  class ChartFont : IChartFont
		{
			public ChartFont(XmlNode XmlDefinition)
			{
				XmlAttributeCollection atts = XmlDefinition.Attributes;

				m_strFontId = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_FONT_ID]);
				m_strFontName = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_FONT_NAME]);
				m_strFontForeColor = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_FONT_COLOR]);
				m_isBold = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_FONT_BOLD]);
				m_isItalic = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_FONT_ITALIC]);
				m_isUnderline = Converter.GetXmlValue(false, atts[eXmlChartDef.ATT_FONT_UNDERLINE]);
				m_nFontSize = Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_FONT_SIZE]);
				m_nAlign = Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_FONT_ALIGN]);
			}

			#region Attributes

			private string m_strFontId = string.Empty;
			private string m_strFontName = string.Empty;
			private int m_nFontSize;
			private bool m_isItalic;
			private bool m_isBold;
			private bool m_isUnderline;
			private string m_strFontForeColor = string.Empty;
			/// <summary>
			/// The back color is neither read from nor written to XML, so it only lives in memory.
			/// </summary>
			private string m_strFontBackColor = string.Empty;
			private int m_nAlign;

			#endregion

			#region IChartFont Members

			public string Id
			{
				get { return m_strFontId; }
				set { m_strFontId = value; }
			}

			public string FontName
			{
				get { return m_strFontName; }
				set { m_strFontName = value; }
			}

			public bool isItalic
			{
				get { return m_isItalic; }
				set { m_isItalic = value; }
			}

			public bool isBold
			{
				get { return m_isBold; }
				set { m_isBold = value; }
			}

			public bool isUnderline
			{
				get { return m_isUnderline; }
				set { m_isUnderline = value; }
			}

			public int Size
			{
				get { return m_nFontSize; }
				set { m_nFontSize = value; }
			}

			public string HexaForeColor
			{
				get { return m_strFontForeColor; }
				set { m_strFontForeColor = value; }
			}

			public string HexaBackColor
			{
				get { return m_strFontBackColor; }
				set { m_strFontBackColor = value; }
			}

			public int Align
			{
				get { return m_nAlign; }
				set { m_nAlign = value; }
			}

			/// <summary>
			/// Always throws NotSupportedException on both get and set.
			/// </summary>
			public int VerticalAlign
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Writes the id read on load, so routing by id in ChartAxis and ChartLegend still
			/// works after a round trip.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<" + eXmlChartDef.NAME_FONT);
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_ID, m_strFontId));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_NAME, m_strFontName));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_SIZE, m_nFontSize));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_BOLD, m_isBold));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_ITALIC, m_isItalic));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_UNDERLINE, m_isUnderline));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_COLOR, m_strFontForeColor));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_FONT_ALIGN, m_nAlign));
				builder.Append("/>");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartLine class

		/// <summary>
		/// Line description used for axis tick lines, the axis line itself and fill-effect borders.
		/// </summary>
		[Serializable]
		private class ChartLine : IChartLine
		{
			/// <summary>
			/// Leaves an empty id and color, size 0, type 0 and hidden; ChartAxis and
			/// ChartFillEffect use it as a starting or fallback value.
			/// </summary>
			public ChartLine()
			{
			}
			public ChartLine(XmlNode XmlDefinition)
			{
				XmlAttributeCollection atts = XmlDefinition.Attributes;

				m_strId = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_LINE_ID]);
				m_nType = (eLineType)Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_LINE_TYPE]);
				m_nSize = Converter.GetXmlValue(0, atts[eXmlChartDef.ATT_LINE_SIZE]);
				m_strHexaColor = Converter.GetXmlValue(string.Empty, atts[eXmlChartDef.ATT_LINE_COLOR]);

				// Visibility follows the line type: eLineType.None reads as hidden, every other
				// type as visible.
				if (m_nType != eLineType.None)
					m_isVisible = true;
			}

			#region Attributes

			private string m_strId =string.Empty;
			private double m_nSize;
			private string m_strHexaColor = string.Empty;
			private eLineType m_nType;
			private bool m_isVisible;

			#endregion

			#region IChartLine Members

			public string Id
			{
				get
				{
					return m_strId;
				}
				set
				{
					m_strId = value;
				}
			}

			public double Size
			{
				get
				{
					return m_nSize;
				}
				set
				{
					m_nSize = value;
				}
			}

			public string HexaColor
			{
				get
				{
					return m_strHexaColor;
				}
				set
				{
					m_strHexaColor = value;
				}
			}

			public eLineType LineType
			{
				get
				{
					return m_nType;
				}
				set
				{
					m_nType = value;
				}
			}

			public bool IsVisible
			{
				get
				{
					return m_isVisible;
				}
				set
				{
					m_isVisible = value;
				}
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Visibility is not written. On the next read it is derived again from the type, so a
			/// visible flag set by hand on a line of type None is lost after a round trip.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<" + eXmlChartDef.NAME_LINE);
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LINE_ID, m_strId));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LINE_TYPE, (int)m_nType));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LINE_SIZE, m_nSize));
				builder.Append(Converter.GetXmlAttribute(eXmlChartDef.ATT_LINE_COLOR, m_strHexaColor));
				builder.Append("/>");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartFillEffectCollection class

		/// <summary>
		/// Ordered list of fill effects, one per series, built from every child node.
		/// </summary>
		[Serializable]
		private class ChartFillEffectCollection : BasicListBase<IChartFillEffect>,
													IChartFillEffectCollection
		{
			/// <summary>
			/// No element-name filter is applied: every child, whatever its name, is parsed as an
			/// fxItem and must carry all the attributes ChartFillEffect reads.
			/// </summary>
			public ChartFillEffectCollection(XmlNode XmlDef)
			{
				for (int i=0;i<XmlDef.ChildNodes.Count;i++)
				{
					Add(new ChartFillEffect(XmlDef.ChildNodes[i]));
				}
			}

			#region IXMLTransformable Members

			/// <summary>
			/// Wraps the items in chartSeries in list order, so series effects keep their position
			/// across a round trip.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();
				
				builder.Append("<" + eXmlChartDef.NAME_SERIES_ROOT + ">");

				IEnumerator<IChartFillEffect> enumerator = GetEnumerator();
				while(enumerator.MoveNext())
				{
					IChartFillEffect item = enumerator.Current;
					builder.Append(item.ToXml());
				}

				builder.Append("</" + eXmlChartDef.NAME_SERIES_ROOT + ">");

				return builder.ToString();
			}

			#endregion
		}

		#endregion

		#region ChartFillEffect class

		/// <summary>
		/// Fill settings for a series, legend or annotation background, with an optional border
		/// line.
		/// </summary>
		[Serializable]
		private class ChartFillEffect : IChartFillEffect
		{
			/// <summary>
			/// All eight attributes are required, since each one is read through
			/// GetNamedItem(...).Value. Extra attributes, such as bps on the legend backplane, are
			/// ignored.
			/// </summary>
			public ChartFillEffect(XmlNode XmlDefinition)
			{
				m_nType = (eFillEffectType)Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_TYPE).Value);
				m_strHexaColor = XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_COLOR).Value;
				m_strHexaColorBegin =  XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_BEGIN_COLOR).Value;
				m_strHexaColorEnd = XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_END_COLOR).Value;
				m_nGradientStyle = (eGradientStyle)Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_GRADIENT_STYLE).Value) ;
				m_nGradientVariant = (eGradientVariant)Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_GRADIENT_VARIANT).Value);
				m_nAdvancedGradientId = Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_ADVANCED_GRADIENT_ID).Value);
				m_nTransparency = Converter.ToInt(XmlDefinition.Attributes.GetNamedItem(eXmlChartDef.ATT_FILL_TRANSPARENCY).Value);

				// The first child node is taken as the border whatever its name. Without children
				// the blank ChartLine from the field initializer remains, and ToXml writes it as a
				// brd with empty id and color.
				if (XmlDefinition.ChildNodes.Count > 0)
				{
					m_MyBorder = new ChartLine(XmlDefinition.ChildNodes[0]);
				}
			}

			#region Attributes

			private eFillEffectType m_nType;
			private eGradientStyle m_nGradientStyle;
			private eGradientVariant m_nGradientVariant;
			private string m_strHexaColor = string.Empty;
			private string m_strHexaColorBegin = string.Empty;
			private string m_strHexaColorEnd = string.Empty;
			private int m_nAdvancedGradientId;
			private IChartLine m_MyBorder = new ChartLine();
			private int m_nTransparency;

			#endregion

			#region IChartFillEffect Members

			public eFillEffectType Type
			{
				get
				{
					return m_nType;
				}
				set
				{
					m_nType = value;
				}
			}

			public eGradientStyle GradientStyle
			{
				get
				{
					return m_nGradientStyle;
				}
				set
				{
					m_nGradientStyle = value;
				}
			}

			public eGradientVariant GradientVariant
			{
				get
				{
					return m_nGradientVariant;
				}
				set
				{
					m_nGradientVariant = value;
				}
			}

			public string HexaColor
			{
				get
				{
					return m_strHexaColor;
				}
				set
				{
					m_strHexaColor = value;
				}
			}

			public string HexaColorBegin
			{
				get
				{
					return m_strHexaColorBegin;
				}
				set
				{
					m_strHexaColorBegin = value;
				}
			}

			public string HexaColorEnd
			{
				get
				{
					return m_strHexaColorEnd;
				}
				set
				{
					m_strHexaColorEnd = value;
				}
			}

			public int AdvancedGradientId
			{
				get
				{
					return m_nAdvancedGradientId;
				}
				set
				{
					m_nAdvancedGradientId = value;
				}
			}

			public IChartLine Border
			{
				get
				{
					return m_MyBorder;
				}
				set
				{
					m_MyBorder = value;
				}
			}

			public int Transparency
			{
				get
				{
					return m_nTransparency;
				}
				set
				{
					m_nTransparency = value;
				}
			}

			#endregion

			#region IXMLTransformable Members

			/// <summary>
			/// Builds the element by hand rather than through Converter.GetXmlAttribute, and values
			/// are inserted as they stand.
			/// </summary>
			public string ToXml()
			{
				StringBuilder builder = new StringBuilder();

				builder.Append("<" + eXmlChartDef.NAME_FILL_EFFECT);
				builder.Append(" " + eXmlChartDef.ATT_FILL_TYPE + "=\"" + (int)m_nType + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_COLOR + "=\"" + m_strHexaColor + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_BEGIN_COLOR + "=\"" + m_strHexaColorBegin + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_END_COLOR + "=\"" + m_strHexaColorEnd + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_GRADIENT_STYLE + "=\"" + (int)m_nGradientStyle + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_GRADIENT_VARIANT + "=\"" + (int)m_nGradientVariant + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_ADVANCED_GRADIENT_ID + "=\"" + m_nAdvancedGradientId + "\"");
				builder.Append(" " + eXmlChartDef.ATT_FILL_TRANSPARENCY + "=\"" + m_nTransparency + "\"");
				// The only place in this file that writes the version attribute.
				builder.Append(" " + eXmlChartDef.ATT_VERSION + "=\"1.0.0\"");
				builder.Append(">");
				builder.Append(m_MyBorder.ToXml());
				builder.Append("</" + eXmlChartDef.NAME_FILL_EFFECT + ">");
				
				return builder.ToString();
			}

			#endregion
		}

		#endregion
	}
}
