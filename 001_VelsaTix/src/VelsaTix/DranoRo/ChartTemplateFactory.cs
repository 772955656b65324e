/*
 * Builds and manages chart templates: the factory methods hand out a placeholder "no chart"
 * template, new or default templates, and templates loaded by id, from a database row or from XML,
 * plus a per-user collection. ChartTemplate keeps all its state in the inherited MyDbObject row of
 * AV_ChartTemplates, with the engine held as an int in SourceEngine and the JSON text in
 * Definition. A template whose engine is not Javascript is replaced by the default template when
 * loaded by id, rewritten to the default Highcharts definition when loaded from XML, and left out
 * of the collection. Errors are not thrown; they are recorded in MyLastException and signalled
 * through return values.
 */
using MelveZo;
using VelsaTix.SyvonixAnalysisPortfolio;
using System;
using VelsaTix.TelneNo;
using VelsaTix.MelveZo;
using System.Xml;
using System.Collections;
using VelsaTix.LorreLio;
using System.IO;
using VelsaTix.Analysis.UserData;
using System.Linq;
using System.Text.RegularExpressions;
using LinqToObjects = System.Linq.Enumerable;
using System.Text;
using System.Data;

namespace VelsaTix.DranoRo
{
    public sealed class ChartTemplateFactory
    {
        /// <summary>
        /// Used as ObjectTypeName for each ChartTemplate and as the object type in the per-user
        /// shared SQL query.
        /// </summary>
        public const string ObjectType = "charttemplate";
        /// <summary>
        /// Id of the placeholder template; also the fallback id when XML has no ID attribute, and
        /// the id that a changed XML import is reset to before it is saved.
        /// </summary>
        public const int NoChart = 0;

        /// <summary>
        /// Each call returns a fresh placeholder with id 0 whose save, delete and sharing methods
        /// all return false.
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
        /// Returns an unsaved template whose definition is the built-in Highcharts column chart,
        /// which passes the JSON checks in CanSave.
        /// </summary>
        public static IChartTemplate GetDefaultTemplate()
        {
            IChartTemplate myChartTemplate = new ChartTemplate();
            myChartTemplate.Definition = DefaultChartEngineDefinition;
            return myChartTemplate;
        }

        /// <summary>
        /// Puts the given string into a new unsaved Javascript template without checking it; the
        /// definition is validated only when CanSave runs.
        /// </summary>
        public static IChartTemplate GetChartAJAXTemplate(string ajaxDefinition)
        {
            IChartTemplate myChartTemplate = new ChartTemplate();
            myChartTemplate.Definition = ajaxDefinition;
            return myChartTemplate;
        }

        /// <summary>
        /// Loads the row for id; if its stored engine is not Javascript, that template is discarded
        /// and an unsaved default template, not carrying id, is returned instead. The cast holds
        /// because GetDefaultTemplate always builds a ChartTemplate.
        /// </summary>
        public static IChartTemplate GetChartTemplate(int id)
        {
            var template = new ChartTemplate(id);

            if (template.ChartEngine != eChartEngine.Javascript)
            {
                template = (ChartTemplate)GetDefaultTemplate();
            }

            return template;
        }

        public static IChartTemplate GetChartTemplate(DbObjectComposite dbObject)
        {
            return new ChartTemplate(dbObject);
        }

        /// <summary>
        /// Builds from a ChartTemplate XML element; the XmlNode constructor decides whether a
        /// changed definition is saved.
        /// </summary>
        public static IChartTemplate GetChartTemplate(XmlNode xmlDefinition, ePortfolioItemLoadingType loadingType)
        {
            return new ChartTemplate(xmlDefinition);
        }

        /// <summary>
        /// Lists the placeholder first, then the Javascript templates shared with myUser.
        /// </summary>
        public static IChartTemplateCollection GetChartTemplateCollection(User myUser)
        {
            return new ChartTemplateCollection(myUser);
        }

        public const string XmlChartTemplate = "ChartTemplate";
        private const string XmlId = "ID";
        private const string XmlName = "name";
        private const string XmlChartEngine = "ChartEngine";
        /// <summary>
        /// Has a non-empty string "name" key, so it satisfies ValidateJSONDefinition.
        /// </summary>
        private const string DefaultChartEngineDefinition = "{\"name\":\"Highcharts\",\"options\":{\"chartType\":\"column\"}}";

        /// <summary>
        /// Placeholder for "no chart": fixed id 0 and name, persistence and sharing writes return
        /// false, and serialisation yields only id, name and an empty md5.
        /// </summary>
        [Serializable]
        private class NoChartTemplate : IChartTemplate
        {
            public NoChartTemplate()
            {
                Id = NoChart;
                Name = "No chart";
                LastException = null;

                // Fixed audit values: no dates, creator and updater 1, never deleted.
                CreationDate = 0;
                CreatedBy = 1;
                UpdateDate = 0;
                UpdatedBy = 1;
                DeletionDate = 0;
                DeletedBy = 0;
                IsDeleted = false;
            }

            public Exception LastException { get; private set; }

            public string GetMD5()
            {
                return string.Empty;
            }

            public int Id { get; private set; }

            public string Name { get; set; }

            public int ApplyTo { get; set; }

            public int CreatedBy { get; private set; }

            public double CreationDate { get; private set; }

            public int UpdatedBy { get; private set; }

            public double UpdateDate { get; private set; }

            public bool IsDeleted { get; private set; }

            public int DeletedBy { get; private set; }

            public double DeletionDate { get; private set; }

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
                return string.Empty;
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            /// <summary>
            /// Emits id, name and an empty md5 under the same keys that ChartTemplate.ToJSON uses,
            /// so both kinds can sit in one collection output.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                var myBuilder = new JSONBuilder();
                myBuilder.OpenObject();
                myBuilder.Append("id", Id);
                myBuilder.Append(XmlName, Name);
                myBuilder.Append("md5", GetMD5());
                myBuilder.CloseObject();

                return myBuilder.ToString();
            }

            /// <summary>
            /// Plain auto properties; this instance is added to the collection directly, so the
            /// Javascript filter in IsAvailable never sees it.
            /// </summary>
            public string Definition { get; set; }

            public eChartEngine ChartEngine { get; set; }

            public void Export(Stream outputStream)
            {
                //Nothing special here for now
            }

            public IUserSharingCollection GetSharings()
            {
                return UserSharingFactory.GetCollection();
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return false;
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return false;
            }

            /// <summary>
            /// Returns the same instance; the placeholder has no database row to duplicate.
            /// </summary>
            public IChartTemplate Clone()
            {
                return this;
            }
        }

        /// <summary>
        /// Chart template backed by one AV_ChartTemplates row keyed by ChartTemplateId and labelled
        /// by Name; its properties read and write fields of MyDbObject.
        /// </summary>
        [Serializable]
        private sealed class ChartTemplate : DbObjectBase, IChartTemplate
        {
            /// <summary>
            /// New unsaved template; the engine is set to Javascript so that CanSave's engine check
            /// passes once a definition is given.
            /// </summary>
            public ChartTemplate()
            {
                ObjectTypeName = ObjectType;
                PermissionKey = "chartTemplates";

                Init("AV_ChartTemplates", "ChartTemplateId", "Name");
                ChartEngine = eChartEngine.Javascript;
            }

            /// <summary>
            /// Loads the row by id and leaves the engine as stored; a missing Definition field only
            /// records an error and the object is still returned, so callers must check the
            /// recorded exception.
            /// </summary>
            public ChartTemplate(int templateId)
            {
                ObjectTypeName = ObjectType;
                PermissionKey = "chartTemplates";

                Init("AV_ChartTemplates", "ChartTemplateId", "Name", templateId);

                if (!MyDbObject.ContainsField("Definition"))
                {
                    MyLastException = new Exception("Cannot find the definition of ChartTemplate " + templateId);
                }
            }

            /// <summary>
            /// Init runs first without an id so that the object has a blank row even when it
            /// returns early on a wrong tag name or on missing attributes.
            /// </summary>
            public ChartTemplate(XmlNode xmlDefinition)
            {
                ObjectTypeName = ObjectType;
                PermissionKey = "chartTemplates";
                Init("AV_ChartTemplates", "ChartTemplateId", "Name");

                if (xmlDefinition.Name != ChartTemplateFactory.XmlChartTemplate)
                {
                    MyLastException = new Exception("Incorrect tag name");
                    return;
                }

                var attributes = xmlDefinition.Attributes;

                if (attributes == null)
                {
                    return;
                }

                // With no ID attribute the fallback is NoChart, so the second Init receives 0.
                var templateId = Converter.GetXmlValue(NoChart, attributes[XmlId]);
                // Re-initialises with the id so the comparisons below run against the stored
                // values.
                Init("AV_ChartTemplates", "ChartTemplateId", "Name", templateId);

                var hasChanged = false;

                // The XML's id and name overwrite the loaded values; only the definition and
                // engine comparisons below set hasChanged.
                MyDbObject["ChartTemplateId"].Value = templateId;
                MyDbObject["Name"].Value = Converter.GetXmlValue(string.Empty, attributes[XmlName]);

                //The ML content is different (auto ident)
                if (MyDbObject["Definition"].ValueAsString != xmlDefinition.InnerXml)
                {
                    MyDbObject["Definition"].Value = xmlDefinition.InnerXml;
                    hasChanged = true;
                }

                // The engine attribute is optional; when present, any value other than javascript
                // in any case maps to DeprecatedDundas, e.g. "Dundas" gives DeprecatedDundas.
                if (attributes[XmlChartEngine] != null
                    && MyDbObject["SourceEngine"].ValueAsInt != (int)GetChartEngine(attributes[XmlChartEngine].Value))
                {
                    MyDbObject["SourceEngine"].Value = (int)GetChartEngine(attributes[XmlChartEngine].Value);
                    hasChanged = true;
                }

                // Runs after the attribute is applied, so a non-Javascript engine from either the
                // row or the XML is forced to Javascript and its definition replaced by the
                // default one.
                if (ChartEngine != eChartEngine.Javascript)
                {
                    ChartEngine = eChartEngine.Javascript;
                    MyDbObject["Definition"].Value = DefaultChartEngineDefinition;
                    hasChanged = true;
                }

                // An unchanged import keeps the id of the existing row and is not saved.
                if (!hasChanged)
                {
                    return;
                }

                // A changed import is saved under id NoChart (0) rather than the id it was read
                // with.
                MyDbObject["ChartTemplateId"].Value = NoChart;

                SaveTemporary();
            }

            public ChartTemplate(DbObjectComposite dbObject)
            {
                ObjectTypeName = ObjectType;
                PermissionKey = "chartTemplates";
                Init(dbObject);
            }

            /// <summary>
            /// Case-insensitive match on the enum's name: "JAVASCRIPT" gives Javascript; any other
            /// string, including an empty one, gives DeprecatedDundas.
            /// </summary>
            private eChartEngine GetChartEngine(string chartEngineAsString)
            {
                if (chartEngineAsString.ToLowerInvariant() == eChartEngine.Javascript.ToString().ToLowerInvariant())
                {
                    return eChartEngine.Javascript;
                }

                return eChartEngine.DeprecatedDundas;
            }

            /// <summary>
            /// Stored as the enum's int value in the SourceEngine column.
            /// </summary>
            public eChartEngine ChartEngine
            {
                get
                {
                    return (eChartEngine)MyDbObject["SourceEngine"].ValueAsInt;
                }

                set
                {
                    MyDbObject["SourceEngine"].Value = (int)value;
                }
            }

            /// <summary>
            /// Writes a zip holding index.html, jquery.js, highcharts.js and chart.json under a
            /// folder named from Name. All four contents are gathered before the zip is created; if
            /// any is null or empty, the error is recorded and the stream is flushed and closed
            /// with nothing written. A null stream only records an error.
            /// </summary>
            public void Export(Stream outputStream)
            {
                if (outputStream == null)
                {
                    MyLastException = new Exception("Could not export the chart template because the output stream argument is null");
                    return;
                }

                var indexFileContent = GetIndexFileContent();

                if (string.IsNullOrEmpty(indexFileContent))
                {
                    MyLastException = new Exception("Could not read the `ChartTemplateIndex` from the resources");
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                var jqueryFileContent = ResourcesManagerUtil.GetFileContent("jquery");

                if (string.IsNullOrEmpty(jqueryFileContent))
                {
                    MyLastException = new Exception("Could not read the `jquery` from the resources");
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                var highchartsFileContent = ResourcesManagerUtil.GetFileContent("highcharts");

                if (string.IsNullOrEmpty(highchartsFileContent))
                {
                    MyLastException = new Exception("Could not read the `highcharts` from the resources");
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                var chartJSONFileContent = GetChartJSONFileContent();

                if (string.IsNullOrEmpty(chartJSONFileContent))
                {
                    MyLastException = new Exception("Could generate the chart.json file");
                    outputStream.Flush();
                    outputStream.Close();
                    return;
                }

                var directoryName = GetDirectoryName();

                var zipStream = new ZipperMemoryStream(outputStream);
                zipStream.AddFile(directoryName + "/index.html", indexFileContent, System.Text.Encoding.UTF8);
                zipStream.AddFile(directoryName + "/jquery.js", jqueryFileContent, System.Text.Encoding.UTF8);
                zipStream.AddFile(directoryName + "/highcharts.js", highchartsFileContent, System.Text.Encoding.UTF8);
                zipStream.AddFile(directoryName + "/chart.json", chartJSONFileContent, System.Text.Encoding.UTF8);

                // When the zip does not close cleanly, closing the output stream is tried here and
                // any exception from it is swallowed.
                if (!zipStream.Close())
                {
                    try
                    {
                        outputStream.Close();
                    }
                    catch { } // Stream seams to be closed already
                }
            }

            /// <summary>
            /// Replaces every #chartname# placeholder with Name; a null or empty resource is
            /// returned unchanged so that Export treats it as missing.
            /// </summary>
            private string GetIndexFileContent()
            {
                var fileContent = ResourcesManagerUtil.GetFileContent("ChartTemplateIndex");

                if (string.IsNullOrEmpty(fileContent))
                {
                    return fileContent;
                }

                return fileContent.Replace("#chartname#", Name);
            }

            /// <summary>
            /// Pretty-prints the stored JSON definition for chart.json; an empty result makes
            /// Export stop.
            /// </summary>
            private string GetChartJSONFileContent()
            {
                return JSONFormatter.Beautify(Definition);
            }

            /// <summary>
            /// Keeps only letters, digits, underscore and hyphen from Name, one regex match per
            /// character, then lowercases: "Sales Q1 (v2)" gives "salesq1v2". A name with none of
            /// these characters gives an empty folder name, so the entries land at "/index.html"
            /// and so on.
            /// </summary>
            private string GetDirectoryName()
            {
                var directoryName = string.Empty;
                var regex = new Regex("([a-zA-Z0-9_-])");
                var matches = regex.Matches(Name);

                directoryName = matches.Cast<Match>().SelectMany((Match m) => { return m.Captures.Cast<Capture>(); }, (m, c) => c).Aggregate(directoryName,
                                   (current, c) => current + c.Value);

                return directoryName.ToLower().Trim();
            }

            /// <summary>
            /// Requires a JSON object whose name key is a non-empty string: the default definition
            /// passes, [1,2] fails the root check and {"name":""} fails the last check; each
            /// failure records its own message.
            /// </summary>
            private bool ValidateJSONDefinition()
            {
                var json = JSON.JsonDecode(Definition);

                if (json == null)
                {
                    MyLastException = new Exception("Invalid JSON of the chart definition");
                    return false;
                }
                else if (!TypeUtil.IsHash(json))
                {
                    MyLastException = new Exception("The root node of the JSON chart definition must be an object {}");
                    return false;
                }

                Hashtable hash = (Hashtable)json;

                if (!hash.ContainsKey(ChartTemplateFactory.XmlName))
                {
                    MyLastException = new Exception("Expected `name` key in the JSON definition");
                    return false;
                }
                else if (!TypeUtil.IsString(hash[XmlName]))
                {
                    MyLastException = new Exception("The `name` key in the JSON definition should be a string");
                    return false;
                }
                else if (string.IsNullOrEmpty(hash[XmlName].ToString()))
                {
                    MyLastException = new Exception("The `name` key in the JSON definition should be a non-empty string");
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Checks run in order and stop at the first failure: empty definition, deprecated or
            /// undefined engine, JSON shape, duplicate risk, then the record limit for "Chart" and
            /// finally the base rules.
            /// </summary>
            protected override bool CanSave()
            {
                // Rules of a chart
                // You can't create a chart without name & definition
                if (Definition == string.Empty)
                {
                    MyLastException = new Exception("The definition of the chart template is empty");
                    return false;
                }
                else if (ChartEngine == eChartEngine.DeprecatedDundas || ChartEngine == eChartEngine.Undefined)
                {
                    MyLastException = new Exception("Dundas and Nevron chart engine has been deprecated");
                    return false;
                }
                else if (ValidateJSONDefinition() == false)
                {
                    return false;
                }
                else if (IsRiskOfDuplicate())
                {
                    return false;
                }

                // IsMaxRecordReached runs before base.CanSave, which is skipped once the limit is
                // reached.
                return IsMaxRecordReached("Chart") == false && base.CanSave();
            }

            /// <summary>
            /// Writes ID, name and ChartEngine attributes and appends the stored definition as raw
            /// inner content, the form the XmlNode constructor reads back through InnerXml.
            /// </summary>
            public string ToXml()
            {
                var builder = new System.Text.StringBuilder();
                builder.Append("<ChartTemplate");

                builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XmlId, Id));
                builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XmlName, Name));
                builder.Append(Converter.GetXmlAttribute(ChartTemplateFactory.XmlChartEngine, ChartEngine.ToString()));

                builder.Append(">");
                builder.Append(MyDbObject["Definition"].ValueAsString);
                builder.Append("</ChartTemplate>");

                return builder.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            public string Definition
            {
                get { return MyDbObject["Definition"].ValueAsString; }
                set { MyDbObject["Definition"].Value = value; }
            }

            /// <summary>
            /// The definition is included only when verbose is true, the engine is Javascript and
            /// the definition is not empty; id, name, md5, permission and resharing are always
            /// written.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                var myBuilder = new JSONBuilder();
                myBuilder.OpenObject();
                myBuilder.Append("id", Id);
                myBuilder.Append(XmlName, Name);

                if (verbose && ChartEngine == eChartEngine.Javascript && Definition != string.Empty)
                {
                    myBuilder.Append("definition", Definition, false);
                }

                myBuilder.Append("md5", GetMD5());
                myBuilder.Append("permission", GetPermission(0, true));
                myBuilder.Append("resharing", GetResharingPermission(0, true));
                myBuilder.CloseObject();

                return myBuilder.ToString();
            }

            /// <summary>
            /// All three sharing methods forward to the base overloads with NoChart (0) and true.
            /// </summary>
            public IUserSharingCollection GetSharings()
            {
                return GetSharings(NoChart, true);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, NoChart, true);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, NoChart, true);
            }

            /// <summary>
            /// The default constructor sets the engine to Javascript, but replacing the row
            /// afterwards brings back the source's stored engine along with its other fields.
            /// </summary>
            public IChartTemplate Clone()
            {
                var newCT = new ChartTemplate();
                newCT.MyDbObject = MyDbObject.Clone();
                return newCT;
            }
        }

        /// <summary>
        /// Per-user list: the placeholder always sits at index 0, followed by the shared templates
        /// whose engine is Javascript.
        /// </summary>
        private class ChartTemplateCollection : BasicListBase<IChartTemplate>, IChartTemplateCollection
        {
            public ChartTemplateCollection(User user)
            {
                string mySqlString = DbObjectCollectionBase.GetSharedSqlString(ObjectType, "AV_ChartTemplates", "ChartTemplateId", "Name", user);
                LoadCollection(mySqlString);
            }

            private void LoadCollection(string sqlQuery)
            {
                // Clears first so that loading again does not duplicate items.
                Clear();
                Add(new NoChartTemplate());

                var myQuery = QueryFactory.GetQuery();
                // The schema is fetched once and reused to build the DbObjectComposite of every
                // row.
                DataTable mySchemaTable = myQuery.GetSchemaTable("AV_ChartTemplates");

                IDataReader Reader = myQuery.GetReader(sqlQuery);

                while (Reader.Read())
                {
                    IChartTemplate chartTemplate = new ChartTemplate(new DbObjectComposite("AV_ChartTemplates", "ChartTemplateId", "Name", mySchemaTable, Reader));
                    // Rows with any other engine, deprecated ones included, are skipped rather
                    // than converted.
                    if (IsAvailable(chartTemplate))
                    {
                        Add(chartTemplate);
                    }
                }

                Reader.Close();
            }

            private static bool IsAvailable(IChartTemplate template)
            {
                bool isAvailable = template.ChartEngine == eChartEngine.Javascript;

                return isAvailable;
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            /// <summary>
            /// Appends each item's JSON through one builder in list order, so the placeholder's
            /// entry comes first; verbose is passed on to every item.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                var myBuilder = new JSONBuilder();

                foreach (var items in this)
                {
                    myBuilder.Append(items.ToJSON(verbose));
                }

                return myBuilder.ToString();
            }
        }
    }
}
