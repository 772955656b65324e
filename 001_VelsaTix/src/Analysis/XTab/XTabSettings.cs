/*
 * Loads, builds, serializes and saves cross-tab settings rows from the AV_Settings table, each
 * pairing a merge-options object with a calculation collection. A static factory hands out
 * instances only through interfaces and hides two private classes: a list that fills itself from
 * database readers, and a settings object built on DbObjectBase. A settings object gets its merge
 * options and calculations in one of four ways: from the row's MergeOptionsDefinition and
 * CalculationsDefinition XML columns via Load, from a Template XML node, from an analysis XML with
 * Flat and Cross sections, or from objects the caller passes in. Save writes both back into those
 * columns as XML before the base save, and after a first insert it also stores the creator's
 * default sharing.
 */
using System;
using System.Xml;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

using LorreLio;
using TelneNo;
using Group = LorreLio.Group;
using Analysis.UserData;

namespace Analysis.XTab
{
    /// <summary>
    /// The collection contract the factory returns: a list of settings that can also render itself
    /// as a JSON array of its items.
    /// </summary>
    public interface IXTabSettingsCollection : MelveZo.IBasicList<IXTabSettings>, MelveZo.IJSONTransformableVerbosable
    {
    }

    /// <summary>
    /// Both implementing classes are private, so callers can obtain collections and settings only
    /// through these static methods.
    /// </summary>
    public sealed class XTabSettingsFactory
    {
        public XTabSettingsFactory()
        {
        }

        #region Constants
        /// <summary>
        /// Used as each object's ObjectTypeName and as the object type passed to the shared SQL
        /// builder.
        /// </summary>
        public const string OBJECT_TYPE = "xtabsettings";
        /// <summary>
        /// The row with this id is loaded first into every collection, and the group query excludes
        /// it explicitly.
        /// </summary>
        public const int DEFAULT_SETTINGS_ID = 1;
        /// <summary>
        /// Element name that ToXml writes and that the Template node constructor requires.
        /// </summary>
        public const string XML_SETTINGS = "Template";
        #endregion

        [System.CLSCompliant(false)]
        public static IXTabSettingsCollection GetCollection(User user, int surveyId)
        {
            return (IXTabSettingsCollection)new XTabSettingsCollection(user, surveyId);
        }

        [System.CLSCompliant(false)]
        public static IXTabSettingsCollection GetCollection(Group MyGroup)
        {
            return (IXTabSettingsCollection)new XTabSettingsCollection(MyGroup);
        }

        [System.CLSCompliant(false)]
        public static IXTabSettings GetSettings()
        {
            return (IXTabSettings)new XTabSettings();
        }

        [System.CLSCompliant(false)]
        public static IXTabSettings GetSettings(int SettingsId)
        {
            return (IXTabSettings)new XTabSettings(SettingsId);
        }

        [System.CLSCompliant(false)]
        public static IXTabSettings GetSettings(int SettingsId, IMergeOptions MergeOptions, ICalculationCollection Calculations)
        {
            return (IXTabSettings)new XTabSettings(SettingsId, MergeOptions, Calculations);
        }

        [System.CLSCompliant(false)]
        public static IXTabSettings GetSettings(XmlNode Node, ePortfolioItemLoadingType LoadingType, IXTabDefinitionContext Context)
        {
            return (IXTabSettings)new XTabSettings(Node, LoadingType, Context);
        }

        /// <summary>
        /// Unlike the overload above, this reads an analysis XML with Name, Flat and Cross
        /// children, and it passes Context and Report by reference so calculation parsing can
        /// update them.
        /// </summary>
        [System.CLSCompliant(false)]
        public static IXTabSettings GetSettings(XmlNode Node, ePortfolioItemLoadingType LoadingType, ref IXTabDefinitionContext Context, ref IPortfolioReport Report)
        {
            return (IXTabSettings)new XTabSettings(Node, LoadingType, ref Context, ref Report);
        }

        #region Cast to base collection type internal class
        private class XTabSettingsCollection : MelveZo.BasicListBase<IXTabSettings>, IXTabSettingsCollection
        {
            /// <summary>
            /// Builds the shared-items query for a user and survey, then also adds virtual settings
            /// objects.
            /// </summary>
            public XTabSettingsCollection(User user, int surveyId)
            {
                string strSQL = DbObjectCollectionBase.GetSharedSqlString(XTabSettingsFactory.OBJECT_TYPE, "AV_Settings", "SettingsId", "Caption", user, surveyId, true);

                InitCollection(strSQL, true);
            }

            public XTabSettingsCollection(Group MyGroup)
            {
                // The extra condition keeps the default row out of the query, because
                // InitCollection already adds it at index 0.
                string strSQL = DbObjectCollectionBase.GetSQLString("AV_Settings", "SettingsId", "Caption", MyGroup, string.Empty, String.Concat(" AND SettingsId<>", XTabSettingsFactory.DEFAULT_SETTINGS_ID));

                InitCollection(strSQL, false);
            }

            /// <summary>
            /// Fills the list in a fixed order: the default row, then the rows of SQLQuery, then
            /// optionally the virtual objects.
            /// </summary>
            private void InitCollection(string SQLQuery, bool LoadVirtual)
            {
                DataTable structure = null;
                IDataReader myIDR = null;

                Query dbQuery = QueryFactory.GetQuery();

                // get default template
                structure = dbQuery.GetSchemaTable("AV_Settings");
                myIDR = dbQuery.GetReader(String.Concat("SELECT * FROM AV_Settings WHERE SettingsId=", XTabSettingsFactory.DEFAULT_SETTINGS_ID));
                // If the default row is missing, nothing is added here and the list stays empty,
                // so the translation step below is skipped.
                if (myIDR.Read())
                {
                    Add(new XTabSettings(new DbObjectComposite("AV_Settings", "SettingsId", "Caption", structure, myIDR)));
                }
                myIDR.Close();

                if (Count > 0)
                {
                    // At this point only the default row can be in the list, so index 0 is that
                    // row.
                    string name = this[0].Name;
                    MelveZo.Translation myTrans = MelveZo.AppContext.GetTranslation();
                    // A missing translation comes back as an empty string, and in that case the
                    // stored name is kept; for example, an untranslated caption stays exactly as
                    // stored.
                    this[0].Name = myTrans[name] != string.Empty ? myTrans[name] : name;
                }

                myIDR = dbQuery.GetReader(SQLQuery);


                while (myIDR.Read())
                {
                    Add(new XTabSettings(new DbObjectComposite("AV_Settings", "SettingsId", "Caption", structure, myIDR)));
                }
                myIDR.Close();

                if (LoadVirtual)
                {
                    // Each virtual object is loaded by its id through the int constructor, which
                    // reads its row and parses its XML definitions.
                    MelveZo.IVirtualObjectCollection col = MelveZo.VirtualObjectFactory.GetCollection("AV_Settings");
                    foreach (MelveZo.IVirtualObject vir in col)
                    {
                        Add(new XTabSettings(vir.Id));
                    }
                }
            }

            /// <summary>
            /// Appends each item's JSON in list order; verbose is passed through to every item.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                MelveZo.JSONBuilder builder = new MelveZo.JSONBuilder();
                foreach (IXTabSettings xtabSettings in this)
                {
                    builder.Append(xtabSettings.ToJSON(verbose));
                }
                return builder.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

        }
        #endregion

        #region Class XTabSettings
        /// <summary>
        /// Database-backed settings whose row columns hold the XML for merge options and
        /// calculations; the field initializers below supply defaults before any constructor body
        /// runs.
        /// </summary>
        private sealed class XTabSettings :
            DbObjectBase, IXTabSettings
        {
            #region Constants
            /// <summary>
            /// Attribute names read from and written to the Template element.
            /// </summary>
            private const string XML_ID = "ID";
            private const string XML_NAME = "Name";
            #endregion

            #region Create
            /// <summary>
            /// Leaves an unsaved object holding the default merge options and the cloned default
            /// calculations from the field initializers.
            /// </summary>
            public XTabSettings()
            {
                this.ObjectTypeName = XTabSettingsFactory.OBJECT_TYPE;

                this.PermissionKey = "xTabSettings";

                this.Init("AV_Settings", "SettingsId", "Caption");
            }

            /// <summary>
            /// Initializes the row by id, then parses its stored XML definitions with the default
            /// definition context.
            /// </summary>
            public XTabSettings(int id)
            {
                this.ObjectTypeName = XTabSettingsFactory.OBJECT_TYPE;

                this.PermissionKey = "xTabSettings";

                this.Init("AV_Settings", "SettingsId", "Caption", id);

                this.Load(XTabFactory.GetDefaultDefinitionContext());
            }

            /// <summary>
            /// Wraps a row that a data reader has already positioned on, then parses its XML
            /// definitions.
            /// </summary>
            public XTabSettings(DbObjectComposite dbObject)
            {
                this.ObjectTypeName = XTabSettingsFactory.OBJECT_TYPE;

                this.PermissionKey = "xTabSettings";

                this.Init(dbObject);

                this.Load(XTabFactory.GetDefaultDefinitionContext());
            }



            /// <summary>
            /// Load is not called here, so the caller's objects replace the defaults and the stored
            /// XML columns are ignored.
            /// </summary>
            public XTabSettings(int settingsId, IMergeOptions mergeOptions, ICalculationCollection calculations)
            {
                this.ObjectTypeName = XTabSettingsFactory.OBJECT_TYPE;

                this.PermissionKey = "xTabSettings";

                this.Init("AV_Settings", "SettingsId", "Caption", settingsId);

                this.m_MyMergeOptions = mergeOptions;
                this.m_MyCalculations = calculations;
            }

            /// <param name="loadingType">Loading type: loads the settings with the same ID if 'Dynamic'</param>
            public XTabSettings(XmlNode node, ePortfolioItemLoadingType loadingType, Analysis.XTab.IXTabDefinitionContext context)
            {
                this.ObjectTypeName = XTabSettingsFactory.OBJECT_TYPE;

                this.PermissionKey = "xTabSettings";

                this.Init("AV_Settings", "SettingsId", "Caption");

                // A node with any other name leaves the object empty, with its default merge
                // options and calculations.
                if (node.Name != XTabSettingsFactory.XML_SETTINGS)
                    return;

                XmlAttributeCollection attribs = node.Attributes;
                // A missing ID attribute yields 0.
                int id = MelveZo.Converter.GetXmlValue(0, attribs[XML_ID]);
                // In Dynamic mode, a nonzero Id after this Init makes the object load the stored
                // definitions and return, ignoring the XML body; with Id 0 the code falls through
                // and builds the object from the XML.
                if (loadingType == ePortfolioItemLoadingType.Dynamic)
                {
                    this.Init("AV_Settings", "SettingsId", "Caption", id);
                    bool flag;
                    if (flag = Id != 0)
                        Load(context);
                    if (flag)
                        return;
                }

                // Writes the XML identity straight into the row fields; for example, ID="5"
                // Name="Sales" sets SettingsId 5 and Caption "Sales".
                m_MyDbObject["SettingsId"].Value = id;
                m_MyDbObject["Caption"].Value = MelveZo.Converter.GetXmlValue(string.Empty, attribs[XML_NAME]);

                XmlNode CrossNode = null;
                // MergeOptions are parsed as soon as they are met, but the Calculations node is
                // only remembered, so the calculations built after the loop always see the merge
                // options whatever the child order.
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode child = node.ChildNodes[i];
                    switch (child.Name)
                    {
                        case "Calculations":
                            CrossNode = child;
                            break;
                        case "MergeOptions":
                            // Parsed with a separate context from GetDefinitionContext(null), not
                            // the caller's context.
                            this.m_MyMergeOptions = (IMergeOptions)VelsaTix.Survey.UserData.MergeOptionsFactory.GetMergeOptions(null, child, VelsaTix.Analysis.XTab.XTabFactory.GetDefinitionContext(null));
                            break;
                    }
                }

                if (CrossNode != null)
                    this.m_MyCalculations = CalculationFactory.GetCollection(CrossNode, this.m_MyMergeOptions, context);
            }

            /// <param name="loadingType">Loading type: loads the settings with the same ID if 'Dynamic'</param>
            public XTabSettings(XmlNode node, ePortfolioItemLoadingType loadingType, ref Analysis.XTab.IXTabDefinitionContext context, ref IPortfolioReport Report)
            {
                this.ObjectTypeName = XTabSettingsFactory.OBJECT_TYPE;

                this.PermissionKey = "xTabSettings";

                this.Init("AV_Settings", "SettingsId", "Caption");

                XmlNode FlatNode = null;
                XmlNode CrossNode = null;

                // Replaces the cloned default calculations with an empty collection, so only items
                // from Flat and Cross end up in it.
                m_MyCalculations = CalculationFactory.GetCollection();

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode child = node.ChildNodes[i];
                    switch (child.Name)
                    {
                        case "Cross":
                            CrossNode = child;
                            break;
                        case "Flat":
                            FlatNode = child;
                            break;
                        case "Name":
                            m_MyDbObject["Caption"].Value = child.InnerText;
                            break;
                        case "MergeOptions":
                            this.m_MyMergeOptions = (IMergeOptions)VelsaTix.Survey.UserData.MergeOptionsFactory.GetMergeOptions(null, child, VelsaTix.Analysis.XTab.XTabFactory.GetDefinitionContext(null));
                            break;
                    }
                }

                // Flat items are always added before Cross items, whatever their order in the
                // document, and each is parsed with the merge options found during the loop.
                if (FlatNode != null)
                {
                    foreach (XmlNode node1 in FlatNode.ChildNodes)
                    {
                        this.m_MyCalculations.Add(CalculationFactory.GetCalculationFromXmlAnalyse(node1, m_MyMergeOptions, ref context, ref Report));
                    }
                }

                if (CrossNode != null)
                {
                    foreach (XmlNode node1 in CrossNode.ChildNodes)
                    {
                        this.m_MyCalculations.Add(CalculationFactory.GetCalculationFromXmlAnalyse(node1, m_MyMergeOptions, ref context, ref Report));
                    }
                }

                // A missing Name gets a random five-digit number: Next(10000, 99999) returns 10000
                // to 99998, because its upper bound is exclusive. The fallback is also noted in
                // Report.
                if (this.Name == string.Empty)
                {
                    System.Random rand = new Random(DateTime.Now.Second);
                    int temp = rand.Next(10000, 99999);
                    this.Name = temp.ToString();
                    Report.Append("The name of settings is not defined, a new one was automatically generated");
                }
            }
            #endregion

            #region Load
            /// <summary>
            /// Id 0 means no stored row, so there is nothing to parse. Otherwise both columns must
            /// hold well-formed XML, and LoadXml throws an XmlException on an empty or malformed
            /// string.
            /// </summary>
            private void Load(IXTabDefinitionContext context)
            {
                if (Id == 0)
                    return;

                XmlDocument xmlMergeOptionsDoc = new XmlDocument();
                xmlMergeOptionsDoc.LoadXml(m_MyDbObject["MergeOptionsDefinition"].ValueAsString);

                // Merge options are parsed first because the calculation collection is built from
                // them.
                m_MyMergeOptions = (IMergeOptions)VelsaTix.Survey.UserData.MergeOptionsFactory.GetMergeOptions(null, xmlMergeOptionsDoc.DocumentElement, VelsaTix.Analysis.XTab.XTabFactory.GetDefinitionContext(null));

                XmlDocument xmlCalcDoc = new XmlDocument();
                xmlCalcDoc.LoadXml(m_MyDbObject["CalculationsDefinition"].ValueAsString);

                m_MyCalculations = CalculationFactory.GetCollection(xmlCalcDoc.DocumentElement, m_MyMergeOptions, context);
            }
            #endregion

            #region MergeOptions
            /// <summary>
            /// Default used until a constructor, Load, Clone or the setter replaces it.
            /// </summary>
            IMergeOptions m_MyMergeOptions = (IMergeOptions)VelsaTix.Survey.UserData.MergeOptionsFactory.GetMergeOptions(null);
            public IMergeOptions MergeOptions
            {
                get
                {
                    return this.m_MyMergeOptions;
                }
                set
                {
                    this.m_MyMergeOptions = value;
                }
            }
            #endregion

            #region Calculations
            /// <summary>
            /// Each instance starts from a Clone of the shared default collection rather than the
            /// default instance itself.
            /// </summary>
            ICalculationCollection m_MyCalculations = CalculationFactory.GetDefaultCollection().Clone();
            public ICalculationCollection Calculations
            {
                get
                {
                    return this.m_MyCalculations;
                }
                set
                {
                    this.m_MyCalculations = value;
                }
            }
            #endregion

            #region ToXml
            /// <summary>
            /// Produces a Template element with ID and HTML-encoded Name attributes, followed by
            /// the calculations and then the merge options XML. This is the shape the Template node
            /// constructor reads back.
            /// </summary>
            public string ToXml(ref IXTabDefinitionContext Context)
            {
                System.Text.StringBuilder xmlResp = new System.Text.StringBuilder();

                xmlResp.Append(String.Concat("<", XTabSettingsFactory.XML_SETTINGS));
                xmlResp.Append(" ID=\"" + this.Id + "\"");
                xmlResp.Append(" Name=\"" + MelveZo.Converter.HTMLEncode(this.Name) + "\"");
                xmlResp.Append(">");

                xmlResp.Append(this.m_MyCalculations.ToXml(ref Context));
                xmlResp.Append(this.m_MyMergeOptions.ToXml());

                xmlResp.Append("</" + XTabSettingsFactory.XML_SETTINGS + ">");

                return xmlResp.ToString();
            }
            #endregion

            /// <summary>
            /// Stored in the row. ToJSON reports a nonzero value as currentSurveyOnly, and the
            /// sharing checks below are keyed on it.
            /// </summary>
            public int SurveyId
            {
                get
                {
                    return m_MyDbObject["SurveyId"].ValueAsInt;
                }
                set
                {
                    m_MyDbObject["SurveyId"].Value = value;
                }
            }

            #region Save/Delete
            /// <summary>
            /// Saving requires both the sharing edit right for this survey and the base class's own
            /// check.
            /// </summary>
            protected override bool CanSave()
            {
                return this.CanEditSharingItem(this.SurveyId, true) && base.CanSave();
            }

            protected override bool CanDelete()
            {
                return this.CanDeleteSharingItem(this.SurveyId, true) && base.CanDelete();
            }

            /// <summary>
            /// The XML columns are refreshed first so the row holds the current objects. bAdd is
            /// read before base.Save because a successful insert gives the object a nonzero Id.
            /// </summary>
            public override bool Save()
            {
                this.m_MyDbObject["MergeOptionsDefinition"].Value = this.m_MyMergeOptions.ToXml();
                this.m_MyDbObject["CalculationsDefinition"].Value = this.m_MyCalculations.ToXml();

                bool bAdd = this.Id == 0;
                bool res = base.Save();

                if (bAdd && Id > 0)
                {
                    // The creator's default sharing for this survey is stored only on first
                    // insert, not on later updates.
                    User me = new User(this.CreatedBy);

                    IUserSharingBaseCollection col = UserSharingFactory.GetDefaultSharingCollection(me, this.SurveyId).ToCollectionBase();

                    this.SaveSharing(col, this.SurveyId, true);
                }

                return res;
            }
            #endregion

            /// <summary>
            /// Uses the default definition context when the caller has none.
            /// </summary>
            public string ToXml()
            {
                IXTabDefinitionContext context = XTabFactory.GetDefaultDefinitionContext();
                
                return this.ToXml(ref context);
            }

            #region Clone
            /// <summary>
            /// Starts from the parameterless constructor, then replaces its row, merge options and
            /// calculations with clones of this object's, so the field defaults are discarded.
            /// </summary>
            public IXTabSettings Clone()
            {
                XTabSettings clone = new XTabSettings();
                clone.m_MyDbObject = m_MyDbObject.Clone();
                clone.m_MyMergeOptions = m_MyMergeOptions.Clone();
                clone.m_MyCalculations = m_MyCalculations.Clone();

                return clone;
            }
            #endregion

            #region ToJSON
            /// <summary>
            /// Always writes id, name, md5, permission, resharing and currentSurveyOnly. Verbose
            /// output adds "definition" and "calculations" only when their JSON is non-empty.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                MelveZo.JSONBuilder builder = new MelveZo.JSONBuilder();

                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("md5", GetMD5());
                builder.Append("permission", GetPermission(SurveyId, true));
                builder.Append("resharing", GetResharingPermission(SurveyId, true));
                builder.Append("currentSurveyOnly", SurveyId != 0);

                if (verbose)
                {
                    string mergeOptions = MergeOptions.ToJSON();
                    if (mergeOptions != string.Empty)
                        builder.Append("definition", mergeOptions, false);

                    // Calculations are rendered across all dimensions, without totals and in
                    // non-verbose form.
                    JSONCalculationSettings settings = new JSONCalculationSettings(eJSONCalculationDimension.All, false, false, false);
                    settings.Dimension = eJSONCalculationDimension.All;
                    settings.IncludeTotals = false;
                    settings.Verbose = false;
                    string calculations = Calculations.ToJSON(settings);

                    if (calculations != string.Empty)
                        builder.Append("calculations", calculations, false);
                }
                builder.CloseObject();
                return builder.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }
            #endregion

            #region Sharing
            /// <summary>
            /// These wrappers pass this object's SurveyId and the same true flag that CanSave and
            /// CanDelete use.
            /// </summary>
            public IUserSharingCollection GetSharings()
            {
                return GetSharings(this.SurveyId, true);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, this.SurveyId, true);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, this.SurveyId, true);
            }
            #endregion
        }
        #endregion
    }
}
