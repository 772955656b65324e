/*
 * Hands out chart templates behind IChartTemplate: a "No chart" placeholder with id NoChart whose
 * save and delete calls do nothing, database-backed templates built from a context, an id, a
 * loaded row or an XML node, and a list loaded from a query built for the current user. Only the
 * Javascript engine stays in use: loading by id falls back to a default Highcharts definition, XML
 * import rewrites other engines to it, the list skips them and saving refuses deprecated ones.
 * Saving also needs a JSON object with a non-empty string "name", and Export zips a page, two
 * scripts and the beautified definition.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using Schemas = VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Survey.UserData;
using VelsaTix.User;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace VelsaTix.Layout
{
	/// <summary>
	/// Provides the chart template according to the Catalogue
	/// </summary>
	public sealed class ChartTemplateFactory
	{
		#region Constants

		/// <summary>
		/// Type of this object in the portfolio
		/// </summary>
		public const string ObjectType = "charttemplate";

		/// <summary>
		/// A XML Node telling about this class
		/// </summary>
		public const string XmlChartTemplate = "ChartTemplate";

		/// <summary>
		/// Attribute names shared by ToXml and the XML constructor. XmlName also serves as the
		/// "name" key in JSON output and in definition validation.
		/// </summary>
		private const string XmlId = "ID";  // do not localize
		private const string XmlName = "name";  // do not localize
		private const string XmlChartEngine = "ChartEngine";  // do not localize
		/// <summary>
		/// The constant value of chart template saved as No chart
		/// </summary>
		public const int NoChart = 0;
		
		/// <summary>
		/// Used for default templates and to replace imported non-Javascript definitions. It
		/// carries the non-empty "name" string that ValidateJSONDefinition requires.
		/// </summary>
		private const string DefaultChartEngineDefinition = "{\"name\":\"Highcharts\",\"options\":{\"chartType\":\"column\"}}";

		#endregion

		#region Factory

		/// <summary>
		/// Return the template named "No chart"
		/// </summary>
		/// <returns></returns>
		public static IChartTemplate GetNoChart()
		{
			return new NoChartTemplate();
		}
		/// <summary>
		/// Factory
		/// </summary>
		/// <param name="context">The context</param>
		/// <returns>A Chart Template</returns>
		public static IChartTemplate GetChartTemplate(IContext context)
		{
			return new ChartTemplate(context);
		}
		/// <summary>
		/// Factory
		/// </summary>
		/// <returns>A Chart Template</returns>
		public static IChartTemplate GetDefaultTemplate()
		{
			// The one-argument constructor already sets the engine to Javascript, so only the
			// definition needs to be set.
			IChartTemplate template = new ChartTemplate(null);
			template.Definition = DefaultChartEngineDefinition;
			return template;
		}

		/// <summary>
		/// Factory for chart template applied to AJAX web part
		/// </summary>
		/// <param name="context"></param>
		/// <param name="ajaxDefinition"></param>
		/// <returns></returns>
		public static IChartTemplate GetChartAJAXTemplate(IContext context,string ajaxDefinition)
		{
			IChartTemplate template = new ChartTemplate(context);
			template.Definition = ajaxDefinition;
			return template;
		}

		/// <summary>
		/// Factory
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="id">The unique template identifier</param>
		/// <returns>A Chart Template</returns>
		public static IChartTemplate GetChartTemplate(IContext context,int id)
		{
		    var template = new ChartTemplate(context,id) ;
            // A stored template whose engine is not Javascript is never handed out; the caller
            // gets a fresh default template instead of the row for that id.
            if (template.ChartEngine != eChartEngine.Javascript) return GetDefaultTemplate();
            return template ;
		}
		/// <summary>
		/// Factory
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="dbObject">The DBObject that represents this chart template</param>
		/// <returns>A Chart Template</returns>
		public static IChartTemplate GetChartTemplate(IContext context,DbObjectComposite dbObject)
		{
			return new ChartTemplate(context,dbObject);
		}
		/// <summary>
		/// Factory
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="xmlDefinition">The XML definition of this object</param>
		/// <param name="loadingType">The loading type of this portfolio item</param>
		/// <returns>A Chart Template</returns>
		public static IChartTemplate GetChartTemplate(IContext context,XmlNode xmlDefinition,ePortfolioItemLoadingType loadingType)
		{
			return new ChartTemplate(context,xmlDefinition);
		}

		/// <summary>
		/// Factory
		/// </summary>
		/// <param name="context">The context</param>
		/// <returns>A collection of chart templates</returns>
		public static IChartTemplateCollection GetChartTemplateCollection(IContext context)
		{
			return new ChartTemplateCollection(context);
		}

		#endregion

		#region Internal Classes
		[Serializable]
		private class NoChartTemplate : IChartTemplate
		{
			#region IChartTemplate Members
			public NoChartTemplate()
			{
			    // Uses NoChart as its id, so it stands for the "No chart" choice; the collection
			    // lists it first.
			    Id = NoChart;
				Name = "No chart";
				LastException = null;
				CreatedAt = 0d;
				CreatedBy = 1;
				UpdatedAt = 0d;
				UpdatedBy = 1;
				DeletedAt = 0d;
				DeletedBy = 0;
				IsDeleted = false;
			}
			public Exception LastException
			{
				get;
				private set;
			}

			#endregion

			#region IMd5 Members

			public string GetMd5()
			{
				return "";
			}

			#endregion

			#region IDbObject Members

			public int Id
			{
				get;
                private set;
			}
			public string Name
			{
				get ;
                set ;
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


            public double CreatedAt
            {
                get;
                private set;
            }
            public int UpdatedBy
            {
                get;
                private set;
            }
            public double UpdatedAt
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
            public double DeletedAt
            {
                get;
                private set;
            }

			public string FriendlyTypeName
			{
				get { return "chart template";}
			}

			/// <summary>
			/// The placeholder cannot be saved, deleted, removed or restored; each call reports
			/// false and changes nothing.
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

			public string ToXml()
			{
				return "";
			}

			public string ToJSON()
			{
				return this.ToJSON(false);
			}

			/// <summary>
			/// Emits id, name and an empty md5 like a stored template, but no permission or
			/// resharing keys.
			/// </summary>
			public string ToJSON(bool verbose)
			{
				var json = new JSONBuilder();
				json.OpenObject();
				json.Append("id", this.Id);
				json.Append(XmlName, this.Name);
                json.Append("md5", this.GetMd5());

				json.CloseObject();

				return json.ToString();
			}

			public string Definition
			{
				get;
				set;
			}
			/// <summary>
			/// No constructor sets this, so it holds the enum's default value until a caller
			/// assigns it.
			/// </summary>
			public eChartEngine ChartEngine
			{
				get;
				set;
			}
			#endregion

			#region IDbObjectSharing Members

			public void Export(Stream outputStream)
			{
			}

			public IUserSharingCollection GetSharings()
			{
				return UserSharingFactory.GetCollection(null);
			}

			public bool SaveSharing(IUserSharingBaseCollection collection)
			{
				return false;
			}

			public bool DeleteSharing(IUserSharingBaseCollection collection)
			{
				return false;
			}
			
			#endregion

			/// <summary>
			/// Returns this same instance, so a change made through the clone, such as to Name,
			/// also shows on the original.
			/// </summary>
			public IChartTemplate Clone()
			{
				return this;
			}
		}

		[Serializable]
		private sealed class ChartTemplate : DbObjectBase, IChartTemplate
		{
			#region Constructors
			/// <summary>
			/// A new template starts on the Javascript engine; the id and row-loading constructors
			/// take the engine from the stored row instead.
			/// </summary>
			public ChartTemplate(IContext context) : base(context,Schemas.Table.ChartTemplates)
			{
				PermissionKey = "chartTemplates";
				Init();
				ChartEngine = eChartEngine.Javascript;
			}
			public ChartTemplate(IContext context,int templateId) : base(context,Schemas.Table.ChartTemplates)
			{
				PermissionKey = "chartTemplates";
				Init(templateId);
			}
			public ChartTemplate(IContext context,XmlNode xmlDefinition) : base(context,Schemas.Table.ChartTemplates)
			{
				PermissionKey = "chartTemplates";
				Init();

				// A node with another name records an invalid-definition exception and leaves the
				// template as freshly initialised.
				if (xmlDefinition.Name != XmlChartTemplate)
				{
					SetException(new InvalidXmlDefinitionException(this), true);
					return;
				}


				XmlAttributeCollection attributes = xmlDefinition.Attributes;
				if (attributes == null) return;

				// A missing ID attribute falls back to NoChart. The imported values below are
				// compared against what Init(id) put in MyDbObject.
				int id = Converter.GetXmlValue(NoChart, attributes[XmlId]);

				Init(id);

				bool willSave = false;

				MyDbObject[Schemas.Table.ChartTemplates.Id].Value = id;
				// The name is overwritten but not compared, so a differing name alone does not
				// count as a change.
				MyDbObject[Schemas.Table.ChartTemplates.Name].Value = Converter.GetXmlValue(string.Empty, attributes[XmlName]);
				// A definition stored before it was escaped may hold raw markup, read back as it was written.
				string definition = xmlDefinition.SelectSingleNode("*") == null ? xmlDefinition.InnerText : xmlDefinition.InnerXml;
				if (MyDbObject[Schemas.Table.ChartTemplates.Definition].ValueAsString != definition)
				{
					MyDbObject[Schemas.Table.ChartTemplates.Definition].Value = definition;
					willSave = true;
				}
				// Example: ChartEngine="Nevron" maps to DeprecatedNevron. If that differs from the
				// stored engine it is written, and the check below then resets the engine to
				// Javascript and the definition to the default.
				if (attributes[XmlChartEngine] != null)
				{
					if (MyDbObject[Schemas.Table.ChartTemplates.SourceEngine].ValueAsInt != (int)GetChartEngine(attributes[XmlChartEngine].Value))
					{
						MyDbObject[Schemas.Table.ChartTemplates.SourceEngine].Value = (int)GetChartEngine(attributes[XmlChartEngine].Value);
						willSave = true;
					}
				}

				if(this.ChartEngine != eChartEngine.Javascript)
				{
					this.ChartEngine = eChartEngine.Javascript;
					MyDbObject[Schemas.Table.ChartTemplates.Definition].Value = DefaultChartEngineDefinition;
					willSave = true;
				}

				// With no change, the template keeps the id it was imported with.
				if (!willSave)
				{
					return;
				}
				
				// Any change clears the id to NoChart, so the changed import no longer carries the
				// id of the stored record it was compared with.
				MyDbObject[Schemas.Table.ChartTemplates.Id].Value = NoChart;
			}
			public ChartTemplate(IContext context,DbObjectComposite dbObject) : base(context,Schemas.Table.ChartTemplates)
			{
				PermissionKey = "chartTemplates";
				Init(dbObject);
			}
			private static eChartEngine GetChartEngine(string chartEngineAsString)
			{
				// The comparison ignores case: "javascript" or "JAVASCRIPT" gives Javascript, and
				// every other string, including an empty one, gives DeprecatedNevron.
				return chartEngineAsString.ToLowerInvariant()!=eChartEngine.Javascript.ToString().ToLowerInvariant() 
					? eChartEngine.DeprecatedNevron 
					: eChartEngine.Javascript;
			}
			#endregion

			#region Properties
			public eChartEngine ChartEngine
			{
				// The engine is kept as an integer in the SourceEngine column and cast back to the
				// enum on each read.
				get { return (eChartEngine)(MyDbObject[Schemas.Table.ChartTemplates.SourceEngine].ValueAsInt); }
				set { MyDbObject[Schemas.Table.ChartTemplates.SourceEngine].Value = (int)value; }
			}
			#endregion

			#region Methods
			public void Export(Stream outputStream)
			{
				// A null stream records an exception and returns without closing anything.
				if (outputStream == null)
				{
					SetException(new NullOutputStreamForExportException(this), true);
					return;
				}

                // All four contents are gathered before anything is written. The first empty one
                // records an exception, flushes and closes the stream and stops, so no partial zip
                // is written.
                string indexContent = GetIndexFileContent();
                if (string.IsNullOrEmpty(indexContent))
                {
                    SetException(new ResourceNotFoundForExportException(this, Core.ResourcesManagerUtil.ResourceTypes.ChartTemplateIndex.ToString()), true);
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                var jqueryContent = ResourcesManagerUtil.GetFileContent(Core.ResourcesManagerUtil.ResourceTypes.jquery.ToString());
                if (string.IsNullOrEmpty(jqueryContent))
                {
                    SetException(new ResourceNotFoundForExportException(this, Core.ResourcesManagerUtil.ResourceTypes.jquery.ToString()), true);
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                var highchartsContent = ResourcesManagerUtil.GetFileContent(Core.ResourcesManagerUtil.ResourceTypes.highcharts.ToString());
                if (string.IsNullOrEmpty(highchartsContent))
                {
                    SetException(new ResourceNotFoundForExportException(this, Core.ResourcesManagerUtil.ResourceTypes.highcharts.ToString()), true);
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                string chartJSONContent = GetChartJSONFileContent();
                if (string.IsNullOrEmpty(chartJSONContent))
                {
                    SetException(new CouldNotGenerateFileException("chart.json"), true);
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

				string dirname = GetDirectoryName();

				// Every entry goes under a folder named from the template, for example
				// "sales/index.html".
				var zipper = new ZipperMemoryWriter(outputStream);
                zipper.WriteFile(dirname + "/index.html", indexContent, Encoding.UTF8);
                zipper.WriteFile(dirname + "/jquery.js", jqueryContent, Encoding.UTF8);
                zipper.WriteFile(dirname + "/highcharts.js", highchartsContent, Encoding.UTF8);
                zipper.WriteFile(dirname + "/chart.json", chartJSONContent, Encoding.UTF8);

			    // When Close reports false, the stream is closed here as well, and any error from
			    // that close is ignored.
			    if (zipper.Close()) return;

                try
                {
                    outputStream.Close();
                }
                catch
                {
                }
			}

		    private string GetIndexFileContent()
			{
                var indexContent = ResourcesManagerUtil.GetFileContent(Core.ResourcesManagerUtil.ResourceTypes.ChartTemplateIndex.ToString());
			    if (string.IsNullOrEmpty(indexContent))
			    {
			        return indexContent;
			    }

                // Fills the "#chartname#" placeholder with the template name. An empty or missing
                // resource is returned unchanged so Export can detect it.
                return indexContent.Replace("#chartname#", Name);
			}

            private string GetChartJSONFileContent()
            {
                // An empty result makes Export fail with a could-not-generate exception for
                // chart.json.
                return JSONFormatter.Beautify(Definition);
            }

            private string GetDirectoryName()
            {
                string dirName = string.Empty;

                // Each match is one allowed character, so joining them keeps only ASCII letters,
                // digits, '_' and '-'. Example: "Sales Q1 (2x)" becomes "SalesQ12x" and then
                // "salesq12x". A name with none of these gives an empty folder, so entries start
                // with '/'.
                var reg = new Regex("([a-zA-Z0-9_-])");
                MatchCollection matches = reg.Matches(Name);
                dirName = matches.Cast<Match>().SelectMany(m => m.Captures.Cast<Capture>(), (m, c) => new { m, c })
                    .Aggregate(dirName, (current, @t) => current + @t.c.Value);
                
                return dirName.ToLower().Trim();
            }
			
			private bool ValidateJSONDefinition()
			{
				// Checks run in order and stop at the first failure, each recording its own
				// exception: valid JSON, decodes to non-null, root is an object, has "name",
				// "name" is a string, "name" is non-empty. Example: [1,2] fails at the object
				// check and {"name":""} fails at the last.
				if (!JSONValidator.Validate(Definition))
				{
					// The validator's own exception is kept when it has one; a generic
					// invalid-format exception is used otherwise.
					Exception ex = JSONValidator.LastException ?? new InvalidJSONFormatException("Invalid chart template definition");
					this.SetException(ex, true);
					return false;
				}

				var json = JSON.JsonDecode(Definition);
				
				if (json == null) 
				{
					this.SetException(new InvalidJSONFormatException("Invalid chart template definition"), true);
					return false; 
				}

				if (!TypeUtil.IsHash(json))
				{
					this.SetException(new JSONObjectExpectedException("root"), true);
					return false;
				}

				var hash = (Hashtable)json;

				// A missing key is reported with the same string-expected exception as a value of
				// the wrong type.
				if (!hash.ContainsKey(XmlName))
				{
					this.SetException(new JSONStringExpectedException(XmlName), true);
					return false;
				}

				if (!TypeUtil.IsString(hash[XmlName]))
				{
					this.SetException(new JSONStringExpectedException(XmlName), true);
					return false;
				}

				var chartName = hash[XmlName].ToString();
				if (string.IsNullOrEmpty(chartName))
				{
					this.SetException(new JSONNonEmptyStringExpectedException(XmlName), true);
					return false;
				}

                return true;
			}
			
			protected override bool CanSave()
			{
				// Checks run in this order: empty definition, Dundas or Nevron engine, JSON shape,
				// then the duplicate and "Chart" record-limit checks and finally the base rules.
				// Any false stops the save.
				if (Definition == string.Empty)
				{
					SetException(new CouldNotSaveException(this, "Empty definition"), true);
					return false;
				}

                if (ChartEngine == eChartEngine.DeprecatedDundas || ChartEngine == eChartEngine.DeprecatedNevron)
                {
                    SetException(new DeprecatedChartEngineException(), true);
                    return false;
                }

				if (!ValidateJSONDefinition())
				{
					return false;
				}

				if (IsRiskOfDuplicate()) return false;
                if (IsMaxRecordReached("Chart")) return false;

				return base.CanSave();
			}

			public string ToXml()
			{
				var xml = new StringBuilder();
				xml.Append('<' + XmlChartTemplate);
				// Attributes carry id, name and engine name, for example "Javascript", which
				// GetChartEngine maps back to the same value when the XML constructor reads it.
				xml.Append(Converter.GetXmlAttribute(XmlId,Id));
				xml.Append(Converter.GetXmlAttribute(XmlName,Name));
				xml.Append(Converter.GetXmlAttribute(XmlChartEngine,ChartEngine.ToString()));
				xml.Append(">");
				// The definition is placed as escaped element content; the XML
				// constructor reads it back through InnerText.
				xml.Append(MyDbObject[Schemas.Table.ChartTemplates.Definition].ValueAsString.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
				xml.Append("</" + XmlChartTemplate + ">");

				return xml.ToString();
			}

			public string ToJSON()
			{
				return this.ToJSON(false);
			}

			#endregion

			#region IChartTemplate Members

			public string Definition
			{
				// Reads and writes the Definition column directly, so validation, export and JSON
				// output all see the current unsaved value.
				get { return MyDbObject[Schemas.Table.ChartTemplates.Definition].ValueAsString; }
				set { MyDbObject[Schemas.Table.ChartTemplates.Definition].Value = value; }
			}

			public string ToJSON(bool verbose)
			{
				var json = new JSONBuilder();
				json.OpenObject();
				json.Append("id", this.Id);
				json.Append(XmlName, this.Name);

				// The definition is only included in verbose output, for Javascript templates, and
				// when it is non-empty; md5 and permission data are always added.
				if (verbose && this.ChartEngine == eChartEngine.Javascript && this.Definition != "")
				{
					json.Append("definition", this.Definition, false);
				}
			    json.Append("md5", GetMd5());
                
				json.Append("permission", this.GetPermission(true));
				json.Append("resharing", this.GetResharingPermission(true));

				json.CloseObject();

				return json.ToString();
			}

			#endregion

			#region IDbObjectSharing Members

			public IUserSharingCollection GetSharings()
			{
				return GetSharings(true);
			}

			public bool SaveSharing(IUserSharingBaseCollection collection)
			{
				return SaveSharing(collection, true);
			}

			public bool DeleteSharing(IUserSharingBaseCollection collection)
			{
				return DeleteSharing(collection, true);
			}
			
			#endregion

			public IChartTemplate Clone()
			{
				// The constructor sets defaults and the Javascript engine. The initializer then
				// replaces MyDbObject with MyDbObject.Clone(), so every field, engine included,
				// comes from that result.
				return new ChartTemplate(Context)
				       	{
                            MyDbObject = MyDbObject.Clone()
				       	};
			}
		}

		private class ChartTemplateCollection : BasicListBase<IChartTemplate>, IChartTemplateCollection
		{
			#region Private members
			private readonly IContext _context = null;
			#endregion

			#region Constructors
			public ChartTemplateCollection(IContext context)
			{
				_context = context;
				// Without a context or user nothing is loaded, not even the "No chart"
				// placeholder, so the list stays empty.
				if (_context == null) return;
				if (_context.User == null) return;
				string sqlQuery = DbObjectCollectionBase.GetSharedSqlString(Schemas.Table.ChartTemplates, _context.User);
				LoadCollection(sqlQuery);
			}
			#endregion

			#region IChartTemplateCollection Members
			private void LoadCollection(string sqlQuery)
			{
				Clear();
				// The placeholder goes first and is added without the availability check that
				// filters the stored rows.
				Add(new NoChartTemplate());
				Query oQuery = QueryFactory.GetQuery();
				IDataReader reader = oQuery.GetReader(sqlQuery);
				while(reader.Read())
				{
					// Each row is wrapped in its own DbObjectComposite; rows whose engine is not
					// Javascript are dropped.
					IChartTemplate ct = new ChartTemplate(_context,new DbObjectComposite(_context,Schemas.Table.ChartTemplates,reader));
					
					if (!IsAvailable(ct))
					{
						continue;
					}

					Add(ct);
				}
				reader.Close();
			}


			private static bool IsAvailable(IChartTemplate template)
			{
				return template.ChartEngine == eChartEngine.Javascript;
			}

			#endregion
			#region IJSONTransformable Members

			public string ToJSON()
			{
				return this.ToJSON(false);
			}

			public string ToJSON(bool verbose)
			{
				var json = new JSONBuilder();
				
				// Appends each item's JSON in list order, placeholder first when the list was
				// loaded, and passes the verbose flag through.
				foreach (IChartTemplate item in this)
				{
					json.Append(item.ToJSON(verbose));
				}
				
				return json.ToString();
			}

			#endregion
		}

		#endregion
	}
}
