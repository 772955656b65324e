using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;

using MelveZo;
using TelneNo;
using Analysis.XTab;

namespace Analysis.UserData
{
    /// <summary>
    /// Portfolios: named folders of saved cross-tabs of a survey, kept in AV_Folders (portfolio)
    /// and AV_FolderContent (items).
    /// </summary>
    [CLSCompliant(false)]
    public static class PortfolioFactory
    {
        /// <summary>
        /// Also the permission key of portfolios and their items, and the prefix of GetKey; Id 12
        /// gives "portfolio-12".
        /// </summary>
        public const string OBJECT_TYPE = "portfolio";
        /// <summary>
        /// Written into the Version column on every save of a portfolio or an item.
        /// </summary>
        public const int CURRENT_VERSION = 1;

        private const string TABLE = "AV_Folders";
        private const string FIELD_ID = "FolderId";
        private const string FIELD_NAME = "FolderName";
        private const string ITEM_TABLE = "AV_FolderContent";
        private const string ITEM_FIELD_ID = "FolderContentId";
        private const string ITEM_FIELD_NAME = "FolderContentTitle";

        public static IPortfolio GetPortfolio()
        {
            return new Portfolio();
        }

        public static IPortfolio GetPortfolio(int Id)
        {
            return new Portfolio(Id);
        }

        public static IPortfolio GetPortfolio(DbObjectComposite DbObject)
        {
            return new Portfolio(DbObject);
        }

        public static IPortfolioItemLoadingOptions GetPortfolioItemLoadingOptions()
        {
            return new PortfolioItemLoadingOptions();
        }

        public static IPortfolioItemLoadingOptions GetPortfolioItemLoadingOptions(XmlNode Node)
        {
            return new PortfolioItemLoadingOptions(Node);
        }

        /// <summary>
        /// Null or empty text gives null rather than an empty document. With no resolver, no
        /// external DTD or entity is fetched while parsing.
        /// </summary>
        private static XmlNode LoadXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        #region Portfolio

        private sealed class Portfolio : DbObjectBase, IPortfolio
        {
            /// <summary>
            /// Unsaved portfolio: Id 0, no items and default export settings.
            /// </summary>
            public Portfolio()
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = OBJECT_TYPE;
                Init(TABLE, FIELD_ID, FIELD_NAME);
                Items = new PortfolioItemCollection();
                Settings = new PortfolioSettings(null);
            }

            public Portfolio(int id)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = OBJECT_TYPE;
                Init(TABLE, FIELD_ID, FIELD_NAME, id);
                Load();
            }

            public Portfolio(DbObjectComposite dbObject)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = OBJECT_TYPE;
                Init(dbObject);
                Load();
            }

            /// <summary>
            /// An empty Settings column gives default export options. The item list is rebuilt
            /// before the Id check, so an unsaved portfolio always has an empty list and no query
            /// runs.
            /// </summary>
            private void Load()
            {
                Settings = new PortfolioSettings(LoadXml(m_MyDbObject["Settings"].ValueAsString));
                Items = new PortfolioItemCollection();
                if (Id == 0) return;

                Query dbQuery = QueryFactory.GetQuery();
                // Read once, so every row's composite is built on the same structure.
                DataTable structure = dbQuery.GetSchemaTable(ITEM_TABLE);
                // Rows flagged deleted are skipped. Items keep FolderContentOrder ascending, which
                // is the order ToXml, ToJSON and ToTabsMLString follow.
                IDataReader reader = dbQuery.GetReader(
                    "SELECT * FROM " + ITEM_TABLE + " WHERE " + FIELD_ID + "=@portfolioId AND isDeleted=0 ORDER BY FolderContentOrder",
                    new Hashtable { { "@portfolioId", Id } });
                while (reader.Read())
                {
                    Items.Add(new PortfolioItem(new DbObjectComposite(ITEM_TABLE, ITEM_FIELD_ID, ITEM_FIELD_NAME, structure, reader)));
                }
                reader.Close();
            }

            public int SurveyId
            {
                get { return m_MyDbObject["SurveyId"].ValueAsInt; }
                set { m_MyDbObject["SurveyId"].Value = value; }
            }

            public IPortfolioItemCollection Items { get; set; }
            public IPortfolioSettings Settings { get; set; }

            public string GetKey()
            {
                return OBJECT_TYPE + "-" + Id;
            }

            /// <summary>
            /// Settings are written into the row only here, so changes to the Settings object are
            /// kept only by a save. Items are not saved with the portfolio; each is saved on its
            /// own.
            /// </summary>
            public override bool Save()
            {
                m_MyDbObject["Settings"].Value = Settings.ToXml();
                m_MyDbObject["Version"].Value = CURRENT_VERSION;
                return base.Save();
            }

            /// <summary>
            /// The owner is written only on the first save (Id 0). A later save, or a null Owner,
            /// leaves UserId unchanged.
            /// </summary>
            public bool Save(LorreLio.User Owner)
            {
                if (Owner != null && Id == 0)
                {
                    m_MyDbObject["UserId"].Value = Owner.Id;
                }
                return Save();
            }

            /// <summary>
            /// Items whose definition is missing or whose cross-tab fails add an empty string, so
            /// they drop out silently.
            /// </summary>
            public string ToTabsMLString()
            {
                StringBuilder tabsml = new StringBuilder();
                foreach (IPortfolioItem item in Items)
                {
                    tabsml.Append(item.ToTabsMLString());
                }
                return tabsml.ToString();
            }

            /// <summary>
            /// The copy is saved first because its new Id is what the items are attached to. A
            /// failed save returns null and copies no item. An item that fails is left out and
            /// reported, and the copy is still returned.
            /// </summary>
            public IPortfolio CopyTo(EvroZo.ISyvonixScriptAdapator Adaptor, WeldeTra.TalraRelsEquivalenceMap Map, IPortfolioReport Report)
            {
                Report.AppendTitle("Copy the portfolio '" + Name + "'...");
                Portfolio copy = new Portfolio();
                copy.Name = Name;
                copy.ApplyTo = ApplyTo;
                copy.SurveyId = Map.Target.Id;
                // Round trip through XML, so the copy does not share the settings object of the
                // source.
                copy.Settings = new PortfolioSettings(LoadXml(Settings.ToXml()));
                if (!copy.Save())
                {
                    Report.Append(copy.LastException != null ? copy.LastException.Message : "The portfolio could not be saved");
                    return null;
                }
                foreach (IPortfolioItem item in Items)
                {
                    IPortfolioItem itemCopy = item.CopyTo(copy.Id, Adaptor, Map, Report);
                    if (itemCopy != null) copy.Items.Add(itemCopy);
                }
                return copy;
            }

            /// <summary>
            /// Name is HTML-encoded to keep the attribute well formed. The settings and item XML
            /// are inserted as they are.
            /// </summary>
            public string ToXml()
            {
                return "<Portfolio ID=\"" + Id + "\" Name=\"" + Converter.HTMLEncode(Name) + "\">" + Settings.ToXml() + Items.ToXml() + "</Portfolio>";
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            public string ToJSON(bool Verbose)
            {
                return ToJSON(new JSONPortfolioSettings(Verbose));
            }

            public string ToJSON(JSONPortfolioSettings JSONSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("md5", GetMD5());
                // Items go into the JSON only in verbose mode.
                if (JSONSettings.Verbose)
                {
                    builder.Append(eJSONPortfolioItem.ITEMS, Items.ToJSON(JSONSettings), false);
                }
                builder.CloseObject();
                return builder.ToString();
            }

            public LorreLio.IUserSharingCollection GetSharings()
            {
                return GetSharings(SurveyId, false);
            }

            public bool SaveSharing(LorreLio.IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, SurveyId, false);
            }

            public bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, SurveyId, false);
            }
        }

        #endregion

        #region Items

        private sealed class PortfolioItemCollection : BasicListBase<IPortfolioItem>, IPortfolioItemCollection
        {
            public string ToXml()
            {
                StringBuilder sb = new StringBuilder("<Items>");
                foreach (IPortfolioItem item in this)
                {
                    sb.Append(item.ToXml());
                }
                return sb.Append("</Items>").ToString();
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            public string ToJSON(JSONPortfolioSettings JSONSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolioItem item in this)
                {
                    builder.Append(item.ToJSON(JSONSettings));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// An item row of AV_FolderContent. Its FolderId column holds the Id of the portfolio it
        /// belongs to.
        /// </summary>
        private sealed class PortfolioItem : DbObjectBase, IPortfolioItem
        {
            private IXTabDefinition m_MyDefinition;

            public PortfolioItem()
            {
                ObjectTypeName = "portfolioitem";
                // Items use the portfolio permission key, so access to an item follows the
                // portfolio rights.
                PermissionKey = OBJECT_TYPE;
                Init(ITEM_TABLE, ITEM_FIELD_ID, ITEM_FIELD_NAME);
                LoadingOptions = new PortfolioItemLoadingOptions();
            }

            public PortfolioItem(DbObjectComposite dbObject)
            {
                ObjectTypeName = "portfolioitem";
                PermissionKey = OBJECT_TYPE;
                Init(dbObject);
                // An empty LoadingOptions column gives default options.
                LoadingOptions = new PortfolioItemLoadingOptions(LoadXml(m_MyDbObject["LoadingOptions"].ValueAsString));
            }

            /// <summary>
            /// The stored cross-tab definition is read on first use.
            /// </summary>
            public IXTabDefinition Definition
            {
                get
                {
                    // Parsed once and cached. An empty definition column leaves the cache null, so
                    // it is checked again on each read.
                    if (m_MyDefinition == null)
                    {
                        XmlNode node = LoadXml(m_MyDbObject["FolderContentDefinition"].ValueAsString);
                        if (node != null)
                        {
                            // Uses the loading options in force at the first read; later changes
                            // to LoadingOptions do not re-parse the definition.
                            m_MyDefinition = XTabFactory.GetDefinition(node, LoadingOptions, XTabFactory.GetDefinitionContext(SurveyId));
                        }
                    }
                    return m_MyDefinition;
                }
                set { m_MyDefinition = value; }
            }

            public IPortfolioItemLoadingOptions LoadingOptions { get; set; }

            public int PortfolioId
            {
                get { return m_MyDbObject[FIELD_ID].ValueAsInt; }
                set { m_MyDbObject[FIELD_ID].Value = value; }
            }

            public int SurveyId
            {
                get { return m_MyDbObject["SurveyId"].ValueAsInt; }
                set { m_MyDbObject["SurveyId"].Value = value; }
            }

            public int Order
            {
                get { return m_MyDbObject["FolderContentOrder"].ValueAsInt; }
            }

            /// <summary>
            /// For an unsaved item the order stays in memory until its first save. A saved item is
            /// written at once, without serializing the definition and options again.
            /// </summary>
            public bool ChangeOrder(int Order)
            {
                m_MyDbObject["FolderContentOrder"].Value = Order;
                return Id == 0 || base.Save();
            }

            public string GetKey()
            {
                return "portfolioitem-" + Id;
            }

            public bool Save(IXTabDefinitionContext Context)
            {
                // Context is passed by reference, so the serialization may update it. A null
                // definition is stored as an empty string.
                m_MyDbObject["FolderContentDefinition"].Value = Definition != null ? Definition.ToXml(ref Context) : string.Empty;
                m_MyDbObject["FolderContentType"].Value = (int)ePortfolioItemType.CrossTab;
                m_MyDbObject["LoadingOptions"].Value = LoadingOptions.ToXml();
                m_MyDbObject["Version"].Value = CURRENT_VERSION;
                // A new item with no order goes last: with 3 live items in the portfolio it gets
                // 4. This reloads the portfolio and all its items from the database.
                if (Id == 0 && Order == 0)
                {
                    m_MyDbObject["FolderContentOrder"].Value = new Portfolio(PortfolioId).Items.Count + 1;
                }
                return Save();
            }

            public string ToTabsMLString()
            {
                if (Definition == null) return string.Empty;
                IXTab xtab = XTabFactory.GetXTab(Definition);
                if (!xtab.Execute())
                {
                    // A failed cross-tab is kept in LastException and the item renders as an empty
                    // string.
                    m_MyLastException = xtab.LastException;
                    return string.Empty;
                }
                xtab.Results.PortfolioItem = this;
                return xtab.Results.ToTabsMLString();
            }

            public string ToXml()
            {
                // The definition is taken from the stored column, not from Definition, so changes
                // not yet saved do not appear.
                return "<Item ID=\"" + Id + "\" Name=\"" + Converter.HTMLEncode(Name) + "\" Order=\"" + Order + "\">" +
                       LoadingOptions.ToXml() + m_MyDbObject["FolderContentDefinition"].ValueAsString + "</Item>";
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            public string ToJSON(JSONPortfolioSettings JSONSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("order", Order);
                builder.Append(eJSONPortfolioItem.PORTFOLIO, PortfolioId);
                builder.Append("md5", GetMD5());
                builder.CloseObject();
                return builder.ToString();
            }

            /// <summary>
            /// Returns null, with the reason in the report, when translation or the save fails.
            /// </summary>
            public IPortfolioItem CopyTo(int TargetPortfolioId, EvroZo.ISyvonixScriptAdapator Adaptor, WeldeTra.TalraRelsEquivalenceMap Map, IPortfolioReport Report)
            {
                Report.AppendTitle("Copy the portfolio item '" + Name + "'...");
                PortfolioItem copy = new PortfolioItem();
                copy.Name = Name;
                copy.PortfolioId = TargetPortfolioId;
                copy.SurveyId = Map.Target.Id;
                // Cloned, so later changes to the copy's options leave the source untouched.
                copy.LoadingOptions = LoadingOptions.Clone();
                IXTabDefinitionContext context = XTabFactory.GetDefinitionContext(copy.SurveyId);
                // the definition's question keys are those of the target survey; an empty translation failed
                string definition = Adaptor.ToTargetSurvey(m_MyDbObject["FolderContentDefinition"].ValueAsString);
                if (definition == string.Empty && Adaptor.LastException != null)
                {
                    Report.Append("Error during the definition translation: " + Adaptor.LastException.Message);
                    return null;
                }
                // An empty translation with no LastException yields no node. The copy is then
                // saved with an empty definition.
                XmlNode node = LoadXml(definition);
                if (node != null)
                {
                    // Parsed with the source's loading options. The context may be updated here
                    // and is then used for the save.
                    copy.Definition = XTabFactory.GetDefinition(node, LoadingOptions, ref context, ref Report);
                }
                if (!copy.Save(context))
                {
                    Report.Append(copy.LastException != null ? copy.LastException.Message : "The portfolio item could not be saved");
                    return null;
                }
                return copy;
            }

            /// <summary>
            /// The clone has a copy of the row, with the same Id. It shares the source's Definition
            /// object. When the source never read its definition, the clone parses its own on first
            /// use.
            /// </summary>
            public IPortfolioItem Clone()
            {
                PortfolioItem clone = new PortfolioItem(m_MyDbObject.Clone());
                clone.LoadingOptions = LoadingOptions.Clone();
                clone.Definition = m_MyDefinition;
                return clone;
            }
        }

        #endregion

        #region Settings and options

        private sealed class PortfolioSettings : IPortfolioSettings
        {
            public PortfolioSettings(XmlNode Node)
            {
                // Only the first child of the Settings element is read, as the export options; any
                // further child is ignored.
                XmlNode export = Node != null ? Node.FirstChild : null;
                ExportOptions = export != null ? (IMergeOptionsExport)VelsaTix.Survey.UserData.MergeOptionsFactory.GetExportOptions(export) : (IMergeOptionsExport)VelsaTix.Survey.UserData.MergeOptionsFactory.GetExportOptions();
            }

            public IMergeOptionsExport ExportOptions { get; set; }
            public Exception LastException { get; private set; }

            public string ToXml()
            {
                return "<Settings>" + ExportOptions.ToXml() + "</Settings>";
            }
        }

        /// <summary>
        /// The loading options of VelsaTix.Survey.UserData.PortfolioFactory, under this module's types.
        /// </summary>
        private sealed class PortfolioItemLoadingOptions : IPortfolioItemLoadingOptions
        {
            private readonly VelsaTix.Survey.UserData.IPortfolioItemLoadingOptions m_MyOptions;

            public PortfolioItemLoadingOptions() : this(VelsaTix.Survey.UserData.PortfolioFactory.GetPortfolioItemLoadingOptions())
            {
            }

            public PortfolioItemLoadingOptions(XmlNode Node) : this(VelsaTix.Survey.UserData.PortfolioFactory.GetPortfolioItemLoadingOptions(Node))
            {
            }

            private PortfolioItemLoadingOptions(VelsaTix.Survey.UserData.IPortfolioItemLoadingOptions Options)
            {
                m_MyOptions = Options;
            }

            public ePortfolioItemLoadingType this[string PortfolioItemLoadingTypeItem]
            {
                // The two enum types are converted by numeric value, so both must keep the same
                // numbering.
                get { return (ePortfolioItemLoadingType)m_MyOptions[PortfolioItemLoadingTypeItem]; }
                set { m_MyOptions[PortfolioItemLoadingTypeItem] = (VelsaTix.Survey.UserData.ePortfolioItemLoadingType)value; }
            }

            public bool Contains(string PortfolioItemLoadingTypeItem)
            {
                return m_MyOptions.Contains(PortfolioItemLoadingTypeItem);
            }

            public void Update(string Key, ePortfolioItemLoadingType Value)
            {
                this[Key] = Value;
            }

            public IEnumerator<KeyValuePair<string, ePortfolioItemLoadingType>> GetEnumerator()
            {
                foreach (KeyValuePair<string, VelsaTix.Survey.UserData.ePortfolioItemLoadingType> option in m_MyOptions)
                {
                    yield return new KeyValuePair<string, ePortfolioItemLoadingType>(option.Key, (ePortfolioItemLoadingType)option.Value);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public string ToXml()
            {
                return m_MyOptions.ToXml();
            }

            public IPortfolioItemLoadingOptions Clone()
            {
                // The inner options are cloned too, so the clone and the source share no state.
                return new PortfolioItemLoadingOptions(m_MyOptions.Clone());
            }
        }

        #endregion
    }
}
