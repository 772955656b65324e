/*
 * Creates, loads, saves and serialises cross-tab settings templates, each pairing merge options
 * with a collection of calculations. An XTabSettings object is a database record whose
 * MergeOptions and Calculations columns hold XML. It can be filled from that record, from a
 * Template XML node, from an analysis XML node, or from objects passed in, and Save writes both
 * back as XML and stamps the current version. Parsing first makes the object the definition
 * context's CurrentXTabSettings, and calculations are parsed after merge options because they take
 * them as input. XTabSettingsCollection reads the rows for the current survey, drops the default
 * settings (id 1) and puts them back at the front when the user may see them.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.User;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// XTabSettingsFactory Provide static methods to instance the XTabSettings class
    /// </summary>
    public static class XTabSettingsFactory
    {
        #region Fields
        /// <summary>
        /// Db object type
        /// </summary>
        public const String ObjectType = "xtabsettings";

        /// <summary>
        /// The id of the default XTab settings
        /// </summary>
        public const Int32 DefaultSettingsId = 1;

        /// <summary>
        /// Settings node
        /// </summary>
        public const String XmlSettings = "Template";
        #endregion

        #region Methods
        /// <summary>
        /// Gets an XTabSettings instance.
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>IXtabSettings</returns>
        public static IXTabSettings GetSettings(IContext context)
        {
            // New, unsaved settings with default merge options, a clone of the default
            // calculations and the current version number.
            return new XTabSettings(context);
        }

        /// <summary>
        /// Get an XTabSettings instance
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="settingsId">Settings id</param>
        /// <returns>If the id is not defined, no data will be loaded</returns>
        public static IXTabSettings GetSettings(IContext context, Int32 settingsId)
        {
            // Loads the record with this id and parses its stored XML; if the Id is 0 after Init,
            // Load is skipped and the defaults stay.
            return new XTabSettings(context, settingsId);
        }

        /// <summary>
        /// Get an XTabSettings instance
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="settingsId">Settings id</param>
        /// <param name="mergeOptions">Merge options</param>
        /// <param name="calculations">Calculations</param>
        /// <returns>If the id is not defined, no data will be loaded</returns>
        public static IXTabSettings GetSettings(IContext context, Int32 settingsId, IMergeOptions mergeOptions, ICalculationCollection calculations)
        {
            // Uses the given merge options and calculations as they are, without parsing the XML
            // stored in the record.
            return new XTabSettings(context, settingsId, mergeOptions, calculations);
        }

        /// <summary>
        /// Get an XTabSettings instance
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="node">Node</param>
        /// <param name="loadingType">Loading type</param>
        /// <param name="definitionContext">Definition context</param>
        /// <returns>XTabSettings</returns>
        public static IXTabSettings GetSettings(IContext context, XmlNode node,
                                              ePortfolioItemLoadingType loadingType, IXTabDefinitionContext definitionContext)
        {
            // Reads a Template node; with dynamic loading, a stored record for the node's ID takes
            // precedence over the node's content.
            return new XTabSettings(context, node, loadingType, definitionContext);
        }

        /// <summary>
        /// Get an XTabSettings instance
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="node">Node</param>
        /// <param name="loadingType">Loading type</param>
        /// <param name="definitionContext">Definition context</param>
        /// <param name="report">Report</param>
        /// <returns>An instance created from an XmlDocument</returns>
        public static IXTabSettings GetSettings(IContext context, XmlNode node,
                                              ePortfolioItemLoadingType loadingType, ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
        {
            // Parses an analysis node with Name, Flat, Cross and MergeOptions children; messages
            // such as a generated name are written to report.
            return new XTabSettings(context, node, ref definitionContext, ref report);
        }

        /// <summary>
        /// Get a collection of XTabSettings
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>IXTabSettingsCollection</returns>
        public static IXTabSettingsCollection GetCollection(IContext context)
        {
            // Settings shared with the current user for the current survey, with the default
            // settings at the front when allowed.
            return new XTabSettingsCollection(context);
        }

        /// <summary>
        /// Get a collection of XTabSettings
        /// </summary>
        /// <param name="context">Context</param>
        /// <returns>IXTabSettingsCollection</returns>
        public static IXTabSettingsCollection GetAllXTabSettings(IContext context)
        {
            // Every non-deleted row of the current survey or of no survey (SurveyId 0), ordered by
            // name, without the sharing filter.
            return new XTabSettingsCollection(context, true);
        }

        /// <summary>
        /// Get a collection of XTabSettings for separate groups
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="myGroup">My group</param>
        /// <returns>IXTabSettingsCollection</returns>
        public static IXTabSettingsCollection GetCollection(IContext context, IGroup myGroup)
        {
            // Rows selected for the group, with the default settings id excluded in the SQL
            // itself.
            return new XTabSettingsCollection(context, myGroup);
        }

        #endregion

        #region Classes

        #region XTabSettings

        /// <summary>
        /// Represents the settings of a cross-tab
        /// </summary>
        private sealed class XTabSettings : DbObjectBase, IXTabSettings
        {
            #region Fields

            /// <summary>
            /// Current version of the XTab settings
            /// </summary>
            private const Int32 C_XTAB_VERSION = 535;

            /// <summary>
            /// Id node
            /// </summary>
            private const String XmlId = "ID";

            /// <summary>
            /// Name node
            /// </summary>
            private const String XmlName = "Name";

            /// <summary>
            /// Version node
            /// </summary>
            private const String XmlVersion = "Version";

            /// <summary>
            /// Cross node
            /// </summary>
            private const String XmlCross = "Cross";

            /// <summary>
            /// Flat node
            /// </summary>
            private const String XmlFlat = "Flat";

            #endregion

            #region Constructors

            /// <summary>
            /// Creates an XTabSettings instance.
            /// </summary>
            /// <param name="context">Context</param>
            public XTabSettings(IContext context)
                : base(context, Table.XTabSettings)
            {
                MergeOptions = MergeOptionsFactory.GetMergeOptions(context);
                Calculations = CalculationFactory.GetDefaultCollection(context).Clone();
                /// Init permission keys
                this.PermissionKey = "xTabSettings";
                this.Init();
                // Written after Init, so the new record carries C_XTAB_VERSION from the start;
                // Save stamps it again.
                this.MyDbObject[Table.XTabSettings.Version].Value = C_XTAB_VERSION;
            }

            /// <summary>
            /// Creates an XTabSettings instance.
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="id">Settings id</param>
            public XTabSettings(IContext context, Int32 id) : base(context, Table.XTabSettings)
            {
                // Defaults are assigned first, so a record whose Id is 0 after Init, which Load
                // skips, still has merge options and calculations.
                MergeOptions = MergeOptionsFactory.GetMergeOptions(context);
                Calculations = CalculationFactory.GetDefaultCollection(context).Clone();

                /// Init permission keys
                this.PermissionKey = "xTabSettings";

                this.Init(id);
                // A fresh definition context is fetched for parsing; Load makes this object its
                // current settings.
                this.Load(XTabFactory.GetDefinitionContext(this.Context));
            }

            /// <summary>
            /// Creates an XTabSettings instance.
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="dbObject">Db object</param>
            public XTabSettings(IContext context, DbObjectComposite dbObject)
                : base(context, Table.XTabSettings)
            {
                MergeOptions = MergeOptionsFactory.GetMergeOptions(context);
                Calculations = CalculationFactory.GetDefaultCollection(context).Clone();

                /// Init permission keys
                this.PermissionKey = "xTabSettings";

                // The collection creates one of these for each data reader row, and the row's XML
                // columns are parsed at once, so every listed template is fully parsed.
                this.Init(dbObject);
                this.Load(XTabFactory.GetDefinitionContext(this.Context));
            }

            /// <summary>
            /// Creates an XTabSettings instance.
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="settingsId">Settings id</param>
            /// <param name="mergeOptions">Merge options</param>
            /// <param name="calculations">Calculations</param>
            public XTabSettings(IContext context, Int32 settingsId, IMergeOptions mergeOptions, ICalculationCollection calculations)
                : base(context, Table.XTabSettings)
            {
                /// Init permission keys
                this.PermissionKey = "xTabSettings";

                // No defaults and no Load: the caller's objects are assigned directly and take the
                // place of whatever the record's XML columns hold.
                this.Init(settingsId);
                this.MergeOptions = mergeOptions;
                this.Calculations = calculations;
            }

            /// <summary>
            /// Creates an XTabSettings instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="node">Node</param>
            /// <param name="loadingType">Loading type</param>
            /// <param name="definitionContext">Definition context</param>
            public XTabSettings(IContext context, XmlNode node,
                                ePortfolioItemLoadingType loadingType, IXTabDefinitionContext definitionContext)
                : base(context, Table.XTabSettings)
            {
                this.MergeOptions = MergeOptionsFactory.GetMergeOptions(context);
                this.Calculations = CalculationFactory.GetDefaultCollection(context).Clone();

                /// Init permission keys
                this.PermissionKey = "xTabSettings";

                this.Init();
                // Any node not named Template, or without attributes, leaves the defaults set
                // above in place.
                if (node.Name != XmlSettings)
                    return;
                XmlAttributeCollection nodeAttributeCollection = node.Attributes;
                if (nodeAttributeCollection == null)
                    return;
                // 0 is the default value passed to GetXmlValue for the ID attribute.
                var id = Converter.GetXmlValue(0, nodeAttributeCollection[XmlId]);

                // Dynamic loading tries the database first: if a record with this id exists (Id
                // non-zero after Init), its stored XML is used and the node's children are
                // ignored; otherwise, and for every other loading type, the node is read. For
                // example ID="0" always falls through to the node.
                if (loadingType == ePortfolioItemLoadingType.Dynamic)
                {
                    this.Init(id);
                    if (this.Id != 0)
                    {
                        this.Load(definitionContext);
                        return;
                    }
                }

                // The attributes are copied into the record, so the object takes the node's id,
                // name and version even when nothing was loaded from the database.
                this.MyDbObject[Table.XTabSettings.Id].Value = id;
                this.MyDbObject[Table.XTabSettings.Name].Value = Converter.GetXmlValue(String.Empty,
                                                                                     nodeAttributeCollection[XmlName]);
                this.MyDbObject[Table.XTabSettings.Version].Value = Converter.GetXmlValue(0, nodeAttributeCollection[XmlVersion]);

                // Set before the children are parsed, so the merge option and calculation parsers
                // can reach this object through the context.
                definitionContext.CurrentXTabSettings = this;
                XmlNode calculationsNode = null;
                // Only the last Calculations child is kept, and it is parsed after the loop, so
                // the merge options are set whatever order the children appear in.
                for (var index = 0; index < node.ChildNodes.Count; index++)
                {
                    XmlNode childNode = node.ChildNodes[index];
                    switch (childNode.Name)
                    {
                        case "Calculations":
                            calculationsNode = childNode;
                            break;
                        case "MergeOptions":
                            this.MergeOptions = MergeOptionsFactory.GetMergeOptions(this.Context, childNode,
                                                                                    definitionContext);
                            break;
                    }
                }

                // Without a Calculations child, the cloned defaults stay.
                if (calculationsNode != null)
                {
                    Calculations = CalculationFactory.GetCollection(Context, calculationsNode, MergeOptions,
                                                                   definitionContext);
                }
            }

            /// <summary>
            /// Creates an XTabSettings instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="node"> Node</param>
            /// <param name="definitionContext">Definition context</param>
            /// <param name="report">Report</param>
            public XTabSettings(IContext context, XmlNode node,
                                ref IXTabDefinitionContext definitionContext, ref IPortfolioReport report)
                : base(context, Table.XTabSettings)
            {
                this.MergeOptions = MergeOptionsFactory.GetMergeOptions(context);
                this.Calculations = CalculationFactory.GetDefaultCollection(context).Clone();

                /// Init permission keys
                this.PermissionKey = "xTabSettings";

                this.Init();

                // Replaces the cloned defaults assigned just above; calculations from the Flat and
                // Cross children are added to this collection below.
                this.Calculations = CalculationFactory.GetCollection(this.Context);
                /// Set the currents xtabsettings
                definitionContext.CurrentXTabSettings = this;
                // Children are collected first and calculations are built after the loop with the
                // final merge options, so child order does not matter; a repeated Cross or Flat
                // child keeps only the last one.
                XmlNode flat = null;
                XmlNode crossNode = null;
                for (var index = 0; index < node.ChildNodes.Count; index++)
                {
                    XmlNode childNode = node.ChildNodes[index];
                    switch (childNode.Name)
                    {
                        case XmlName:
                            this.MyDbObject[Table.XTabSettings.Name].Value = childNode.InnerText;
                            break;
                        case XmlCross:
                            crossNode = childNode;
                            break;
                        case XmlFlat:
                            flat = childNode;
                            break;
                        case "MergeOptions":
                            this.MergeOptions = MergeOptionsFactory.GetMergeOptions(this.Context, childNode,
                                                                                    definitionContext);
                            break;

                    }
                }

                // Flat calculations are added before cross calculations, whatever their order in
                // the node.
                if (flat != null)
                {
                    foreach (XmlNode node1 in flat.ChildNodes)
                    {
                        // Each child node becomes one calculation; the parser gets the definition
                        // context and report by ref and may replace them for the caller too.
                        this.Calculations.Add( CalculationFactory.GetCalculationFromXmlAnalyse(Context, node1, MergeOptions,
                                                                                 ref definitionContext,
                                                                                 ref report));
                    }
                }

                if (crossNode != null)
                {
                    foreach (XmlNode node1 in crossNode.ChildNodes)
                    {
                        this.Calculations.Add(CalculationFactory.GetCalculationFromXmlAnalyse(Context, node1, MergeOptions,
                                                                                   ref definitionContext,
                                                                                   ref report));
                    }
                }

                // A missing Name child leaves the name empty, so a number from 10000 to 99998
                // becomes the name and the report says so; for example, if Next returns 48213, the
                // name is "48213".
                if (Name == String.Empty)
                {
                    var random = new Random(DateTime.Now.Second);
                    var randomNum = random.Next(10000, 99999);
                    Name = randomNum.ToString(CultureInfo.InvariantCulture);
                    report.Append("The name of settings is not defined, a new one was automatically generated");
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Load an XtabSettings
            /// </summary>
            private void Load(IXTabDefinitionContext definitionContext)
            {
                // Settings without an id have no stored XML, so the defaults set by the
                // constructor stay.
                if (this.Id == 0)
                    return;

                // Set first so the merge option and calculation parsers see this object as the
                // current settings.
                definitionContext.CurrentXTabSettings = this;

                var xdocMergeOptions = new XmlDocument();
                // LoadXml throws an XmlException when the column text is empty or not well-formed,
                // so a loaded record needs both XML columns filled, as Save writes them.
                xdocMergeOptions.LoadXml(this.MyDbObject[Table.XTabSettings.MergeOptions].ValueAsString);
                this.MergeOptions = MergeOptionsFactory.GetMergeOptions(this.Context,
                                                                        xdocMergeOptions.DocumentElement,
                                                                        definitionContext);

                var xdocCalculations = new XmlDocument();
                xdocCalculations.LoadXml(this.MyDbObject[Table.XTabSettings.Calculations].ValueAsString);
                // Parsed after the merge options because the calculation parser takes
                // this.MergeOptions.
                this.Calculations = CalculationFactory.GetCollection(this.Context, xdocCalculations.DocumentElement, this.MergeOptions, definitionContext);
            }

            #region IXTabSettings members

            /// <summary>
            /// Gets the version
            /// </summary>
            public Int32 Version
            {
                get
                {
                    // Read from the record, so it is the version stored on or stamped into the
                    // record, which need not be C_XTAB_VERSION.
                    return this.MyDbObject[Table.XTabSettings.Version].ValueAsInt;
                }
            }

            /// <summary>
            /// Gets the merge options
            /// </summary>
            public IMergeOptions MergeOptions { get; set; }

            /// <summary>
            /// Gets the calculations
            /// </summary>
            public ICalculationCollection Calculations { get; set; }

            /// <summary>
            /// Writes the Template element with the ID, Name and Version attributes that the node
            /// constructor reads, then the calculations and the merge options; only the name is
            /// HTML-encoded, as id and version are integers.
            /// </summary>
            public String ToXml(ref IXTabDefinitionContext definitionContext)
            {
                var strBuilder = new StringBuilder();
                strBuilder.Append("<Template");
                strBuilder.Append(" ID=\"" + Id.ToString() + "\"");
                strBuilder.Append(" Name=\"" + Converter.HTMLEncode(Name) + "\"");
                strBuilder.Append(" Version=\"" + Version.ToString() + "\"");
                strBuilder.Append(">");
                strBuilder.Append(Calculations.ToXml(ref definitionContext));
                strBuilder.Append(MergeOptions.ToXml());
                strBuilder.Append("</Template>");

                return strBuilder.ToString();
            }
            #endregion

            #region IXTabSettingsUserInterface members

            /// <summary>
            /// Gets / Sets the survey id
            /// </summary>
            public Int32 SurveyId
            {
                // 0 means the settings are not bound to a survey; the collection keeps such rows
                // for any survey, and ToJSON sets currentSurveyOnly to SurveyId != 0.
                get { return MyDbObject[Table.XTabSettings.SurveyId].ValueAsInt; }
                
                set { MyDbObject[Table.XTabSettings.SurveyId].Value = value; }
            }

            #endregion

            #region ICRUDDbObject members

            /// <summary>
            /// Determines if the session is in the state so that it can be saved
            /// </summary>
            /// <returns>True if can be saved; otherwise, False</returns>
            protected override Boolean CanSave()
            {
                // && short-circuits: the duplicate check runs first, and base.CanSave runs only
                // when the sharing edit check also passes.
                return !this.IsRiskOfDuplicate() && this.CanEditSharingItem(true) && base.CanSave();
            }

            /// <summary>
            /// Determines if the session is in the state so that it can be deleted
            /// </summary>
            /// <returns>True if can be deleted; otherwise, False</returns>
            protected override Boolean CanDelete()
            {
                // The sharing delete check runs before the base check, and both must pass.
                return this.CanDeleteSharingItem(true) && base.CanDelete();
            }

            /// <summary>
            /// Saves a record in the database
            /// </summary>
            /// <returns>True if saved; otherwise, False</returns>
            public override Boolean Save()
            {
                // The in-memory objects are written to their XML columns on every save, and the
                // version is stamped, so a record read with an older version is stored as
                // C_XTAB_VERSION from then on.
                this.MyDbObject[Table.XTabSettings.MergeOptions].Value = this.MergeOptions.ToXml();
                this.MyDbObject[Table.XTabSettings.Calculations].Value = this.Calculations.ToXml();
				this.MyDbObject[Table.XTabSettings.Version].Value = C_XTAB_VERSION;
                
				// Captured before base.Save; the Id > 0 test afterwards shows that the insert
				// produced an id, and only then is the default sharing applied.
				var newId = Id == 0;
                var flag = base.Save();

                if(newId && Id > 0)
                {
                    IUserSharingBaseCollection defaultSharingCollection = UserSharingFactory.GetDefaultSharingCollection(this.Context).ToCollectionBase();
                    SaveSharing(defaultSharingCollection);
                }
                // Returns the result of base.Save; the result of SaveSharing is not included in
                // it.
                return flag;
            }

            public String ToXml()
            {
                // A fresh definition context from XTabFactory is used, so callers that have none
                // still get the XML.
                IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(this.Context);
                return this.ToXml(ref definitionContext);
            }

            #endregion

            #region Clone members

            public IXTabSettings Clone()
            {
                // The constructor makes a new record, which the cloned MyDbObject then replaces,
                // so the clone keeps the source's id, name and version; merge options and
                // calculations are cloned as well.
                var clone = new XTabSettings(Context)
                {
                    MyDbObject = MyDbObject.Clone(),
                    MergeOptions = MergeOptions.Clone(),
                    Calculations = Calculations.Clone()
                };

                return clone;
            }

            #endregion

            public String ToJSON(JSONXTabSettings jsonSettings)
            {
                var jsonBuilder = new JSONBuilder();
                jsonBuilder.OpenObject();
                jsonBuilder.Append("id", Id);
                jsonBuilder.Append("name", Name);
                jsonBuilder.Append("md5", GetMd5());

                // Creator details are added only for items made by another user; the user object
                // is cached in Context.Cache under a key such as "user-15", so many items by the
                // same creator fetch that user once.
                if (Context != null && CreatedBy != Context.User.Id)
                {
                    if (!Context.Cache.ContainsKey(String.Format("user-{0}", CreatedBy)))
                    {
                        Context.Cache.Add(String.Format("user-{0}", CreatedBy),
                                          UserFactory.GetUser(Context, CreatedBy));
                    }
                    var createdBy = (IUser)Context.Cache[String.Format("user-{0}", CreatedBy)];
                    // A fetched user whose Id is 0 adds no createdBy entry.
                    if (createdBy.Id != 0)
                    {
                        jsonBuilder.Append("createdBy", createdBy.Name);
                    }
                }

                /// Permission and resharing permission
                jsonBuilder.Append("permission", GetPermission(true));
                jsonBuilder.Append("resharing", GetResharingPermission(true));

                // True for settings tied to one survey, false for SurveyId 0.
                jsonBuilder.Append("currentSurveyOnly", SurveyId != 0);

                // Only verbose output carries the merge options and calculations; otherwise the
                // JSON holds identity, creator, permissions and the survey flag.
                if (jsonSettings.Verbose)
                {
                    /// Merge options
                    String mergeOptions = MergeOptions.ToJSON();
                    // Empty JSON strings are left out rather than written as empty members.
                    if (mergeOptions != String.Empty)
                    {
                        jsonBuilder.Append("definition", mergeOptions, false);
                    }

                    // With no calculation settings supplied, all dimensions are serialised with
                    // calculation verbosity off.
                    JSONCalculationSettings calculationSettings = jsonSettings.CalculationSettings ??
                                                                  new JSONCalculationSettings(
                                                                      eJSONCalculationDimension.All)
                                                                      {
                                                                          Dimension = eJSONCalculationDimension.All,
                                                                          Verbose = false
                                                                      };

                    String calculations = Calculations.ToJSON(calculationSettings);
                    if (calculations != String.Empty)
                    {
                        jsonBuilder.Append("calculations", calculations, false);
                    }
                }

                jsonBuilder.CloseObject();

                return jsonBuilder.ToString();
            }

            public String ToJSONMergeOptions()
            {
                // The merge options builder gets id and name appended and the object is closed
                // here, so the result is the merge options object carrying this template's id and
                // name.
                JSONBuilder jsonBuilder = MergeOptions.ToJSONBuilder(true);
                jsonBuilder.Append("id", Id);
                jsonBuilder.Append("name", Name);
                jsonBuilder.CloseObject();

                return jsonBuilder.ToString();
            }

            public String ToJSONRawData()
            {
                var jsonBuilder = new JSONBuilder();
                jsonBuilder.OpenObject();
                jsonBuilder.Append("id", Id);
                jsonBuilder.Append("name", Name);

                // Only the raw-data part of the merge options is emitted; empty output leaves
                // rawData out.
                String raw = MergeOptions.RawData.ToJSON();
                if (raw != String.Empty)
                {
                    jsonBuilder.Append("rawData", raw, false);
                }

                jsonBuilder.CloseObject();

                return jsonBuilder.ToString();
            }

            public String ToJSONCalculations(JSONCalculationSettings calculationSettings)
            {
                // Unlike ToJSON, no default is put in place here; the given settings go straight
                // to the calculation collection.
                return Calculations.ToJSON(calculationSettings);
            }

            #region Sharing system rights

            /// <summary>
            /// Gets sharings
            /// </summary>
            /// <returns>IUserSharingCollection</returns>
            public IUserSharingCollection GetSharings()
            {
                // Each sharing wrapper forwards to the base overload with true, the same flag that
                // CanSave and CanDelete pass to their sharing checks.
                return this.GetSharings(true);
            }

            /// <summary>
            /// Save sharings for this item
            /// </summary>
            /// <param name="collection">Sharings to be saved</param>
            /// <returns>True if all sharings saved successfully; otherwise, False</returns>
            public Boolean SaveSharing(IUserSharingBaseCollection collection)
            {
                return this.SaveSharing(collection, true);
            }

            /// <summary>
            /// Delete sharings for this item
            /// </summary>
            /// <param name="collection">Sharings to be deleted</param>
            /// <returns>True if all sharings deleted successfully; otherwise, False</returns>
            public Boolean DeleteSharing(IUserSharingBaseCollection collection)
            {
                return this.DeleteSharing(collection, true);
            }

            #endregion


            #endregion
        }

        #endregion

        #region XTabSettingsCollection
        /// <summary>
        /// Represents a xtabsettings collection
        /// </summary>
        private class XTabSettingsCollection : BasicListBase<IXTabSettings>, IXTabSettingsCollection
        {
            #region Fields

            /// <summary>
            /// The context
            /// </summary>
            private readonly IContext _context;

            #endregion

            #region Methods

            /// <summary>
            /// Creates an XTabSettingsCollection instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="all">Get all XTabSettings</param>
            public XTabSettingsCollection(IContext context, Boolean all = false)
            {
                // Without a context, a user and a survey, the list stays empty.
                this._context = context;
                if (context != null && context.User != null && context.Survey != null)
                {
                    String sqlQuery;
                    // Default mode takes rows shared with this user in this survey from
                    // GetSharedSqlString, with an ORDER BY placeholder; all mode takes every
                    // non-deleted row of this survey or of no survey, by name, with no sharing
                    // filter.
                    if (!all)
                        sqlQuery =
                            DbObjectCollectionBase.GetSharedSqlString(Table.XTabSettings, context.User, context.Survey.Id, true, "*", " ORDER BY ##fieldName##");
                    else
                        sqlQuery = "SELECT * FROM " + Table.XTabSettings.TableName +
                                " WHERE (" + Table.XTabSettings.SurveyId + "=0" +
                                    " OR " + Table.XTabSettings.SurveyId + "=" + context.Survey.Id.ToString() + ")" +
                                    " AND " + Table.XTabSettings.IsDeleted + "=0" +
                                    " ORDER BY " + Table.XTabSettings.Name;
                    InitCollection(sqlQuery);
                }
            }

            /// <summary>
            /// Creates an XTabSettingsCollection instance
            /// </summary>
            /// <param name="context">Context</param>
            /// <param name="myGroup">My group</param>
            public XTabSettingsCollection(IContext context, IGroup myGroup)
            {
                this._context = context;
                // The default settings are excluded in the SQL; InitCollection may add them back
                // at index 0.
                String sqlQuery = DbObjectCollectionBase.GetSQLString(Table.XTabSettings, myGroup, String.Empty, " AND " + Table.XTabSettings.Id + "<>" + DefaultSettingsId.ToString());

                this.InitCollection(sqlQuery);
            }

            /// <summary>
            /// Init the collection
            /// </summary>
            /// <param name="sqlQuery">Sql statement</param>
            private void InitCollection(String sqlQuery)
            {
                // The survey is needed to filter rows below; the group constructor reaches here
                // without its own null check, so this check covers it.
                if (this._context == null || this._context.Survey == null)
                    return;

                Query query = QueryFactory.GetQuery();
                IDataReader dataReader = query.GetReader(sqlQuery);
                while (dataReader.Read())
                {
                    // The default row is skipped here and, if allowed, inserted at index 0
                    // afterwards so it leads the list.
                    if ((Int32)dataReader[Table.XTabSettings.Id] == DefaultSettingsId)
                        continue;

                    // Rows tied to another survey are dropped; in survey 7, for example, rows with
                    // SurveyId 0 and 7 are kept and a row with SurveyId 3 is skipped.
                    var surveyId = (Int32)dataReader[Table.XTabSettings.SurveyId];
                    if (surveyId != 0 && surveyId != this._context.Survey.Id)
                        continue;

                    // Each row is wrapped in a DbObjectComposite and given to the constructor that
                    // parses its XML columns.
                    this.Add(new XTabSettings(this._context,
                                               new DbObjectComposite(this._context, Table.XTabSettings, dataReader)));
                }

                // The reader is closed before the query below opens another one.
                dataReader.Close();

                // Add the settings of xtabsettings
                Boolean isDefaultOk = true;
                // The default is shown unless all of these hold: there is a user, there are survey
                // settings, at least one other item was found, the survey uses a template other
                // than the default, and the user's rights deny "defaultTemplate" under
                // "properties". An empty list therefore always gets the default when its row
                // exists.
                if (this._context.User != null && this._context.SurveySettings != null && this.Count > 0)
                {
                    // Check if the default template have to be displayed or not
                    if (this._context.SurveySettings.SettingsId != DefaultSettingsId)
                    {
                        IAuthorization authorization = AuthorizationFactory.GetAuthorization(this._context.User.RightId);
                        isDefaultOk = authorization.IsAccessible("properties", "defaultTemplate");
                    }
                }

                if (isDefaultOk)
                {
                    // Read with its own query, because the main query's rows had this id skipped
                    // or excluded.
                    IDataReader drSettings = query.GetReader(
                        "SELECT * FROM " + Table.XTabSettings.TableName
                        + " WHERE " + Table.XTabSettings.Id + "=" + DefaultSettingsId.ToString());
                    if (drSettings.Read())
                    {
                        // Inserting at 0 keeps the default ahead of the ordered items.
                        this.Insert(0, new XTabSettings(this._context,
                                                         new DbObjectComposite(this._context, Table.XTabSettings,
                                                                               drSettings)));
                    }
                    drSettings.Close();

                    if (this.Count > 0)
                    {
                        // The first item's stored name is used as a translation key; when its
                        // translation is non-empty it replaces the name, otherwise the stored name
                        // stays.
                        String defaultSettingsName = this[0].Name;
                        Translation translation = this._context != null && this._context.Translation != null
                                                      ? this._context.Translation
                                                      : null;
                        this[0].Name = translation != null && translation[defaultSettingsName] != String.Empty
                                           ? translation[defaultSettingsName]
                                           : defaultSettingsName;
                    }
                }
            }

            #endregion

            #region Methods

            public String ToJSON(JSONXTabSettings jsonSettings)
            {
                var jsonBuilder = new JSONBuilder();
                // Items are appended in list order, the default first when present; any separators
                // come from JSONBuilder.
                foreach (IXTabSettings xTabSettings in this)
                {
                    jsonBuilder.Append(xTabSettings.ToJSON(jsonSettings));
                }
                return jsonBuilder.ToString();
            }

            #endregion

        }

        #endregion

        #endregion
    }
}
