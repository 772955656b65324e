using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using VelsaTix.Analysis.RawData;
using VelsaTix.Analysis.XTab;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Export;
using VelsaTix.Survey.Scripting;
using VelsaTix.User;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// Portfolios: named folders of saved cross-tabs, raw data tables and section pages of a survey,
    /// kept in AV_Folders (portfolio) and AV_FolderContent (items).
    /// </summary>
    public static class PortfolioFactory
    {
        public const int CurrentVersion = 1;
        private const string XmlPortfolio = "Portfolio";
        private const string XmlItems = "Items";
        private const string XmlSettings = "Settings";
        private const string XmlLoadingOptions = "LoadingOptions";
        private const string XmlSectionPage = "SectionPage";

        public static IPortfolio GetPortfolio(IContext context)
        {
            return new Portfolio(context);
        }

        public static IPortfolio GetPortfolio(IContext context, int portfolioId)
        {
            return new Portfolio(context, portfolioId);
        }

        public static IPortfolio GetPortfolio(IContext context, DbObjectComposite dbObject)
        {
            return new Portfolio(context, dbObject);
        }

        public static IPortfolioItem GetPortfolioItem(IContext context)
        {
            return new PortfolioItem(context);
        }

        public static IPortfolioItem GetPortfolioItem(IContext context, int portfolioItemId)
        {
            return new PortfolioItem(context, new DbObjectComposite(context, Table.PortfolioItems, portfolioItemId));
        }

        public static IPortfolioItemLoadingOptions GetPortfolioItemLoadingOptions()
        {
            return new PortfolioItemLoadingOptions();
        }

        public static IPortfolioItemLoadingOptions GetPortfolioItemLoadingOptions(XmlNode node)
        {
            return new PortfolioItemLoadingOptions(node);
        }

        public static IPortfolioExportOptions GetExportOptions()
        {
            return new PortfolioExportOptions();
        }

        private static XmlNode LoadXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        #region Portfolio

        private sealed class Portfolio : DbObjectBase, IPortfolio
        {
            public Portfolio(IContext context) : base(context, Table.Portfolios)
            {
                Init();
                Items = new PortfolioItemCollection();
                Settings = new PortfolioSettings(null);
            }

            public Portfolio(IContext context, int portfolioId) : base(context, Table.Portfolios)
            {
                Init(portfolioId);
                Load();
            }

            public Portfolio(IContext context, DbObjectComposite dbObject) : base(context, Table.Portfolios)
            {
                Init(dbObject);
                Load();
            }

            private void Load()
            {
                Settings = new PortfolioSettings(LoadXml(MyDbObject[Table.Portfolios.Settings].ValueAsString));
                Items = new PortfolioItemCollection();
                if (Id == 0) return;

                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(
                    "SELECT * FROM " + Table.PortfolioItems.TableName +
                    " WHERE " + Table.PortfolioItems.PortfolioId + "=@portfolioId AND " + Table.PortfolioItems.IsDeleted + "=0" +
                    " ORDER BY " + Table.PortfolioItems.Order,
                    new Hashtable { { "@portfolioId", Id } });
                if (reader == null)
                {
                    SetException(query.LastException);
                    return;
                }
                while (reader.Read())
                {
                    Items.Add(new PortfolioItem(Context, new DbObjectComposite(Context, Table.PortfolioItems, reader)));
                }
                reader.Close();
            }

            public int SurveyId
            {
                get { return MyDbObject[Table.Portfolios.SurveyId].ValueAsInt; }
                set { MyDbObject[Table.Portfolios.SurveyId].Value = value; }
            }

            public IPortfolioItemCollection Items { get; set; }
            public IPortfolioSettings Settings { get; set; }

            public string GetKey()
            {
                return Table.Portfolios.InternalEntityName + "-" + Id;
            }

            public override bool Save()
            {
                MyDbObject[Table.Portfolios.Settings].Value = Settings.ToXml();
                MyDbObject[Table.Portfolios.Version].Value = CurrentVersion;
                bool isNew = Id == 0;
                if (!base.Save()) return false;
                if (isNew && Context != null && Context.User != null)
                {
                    SaveSharing(UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase());
                }
                return true;
            }

            public bool Save(IUser owner)
            {
                if (owner != null && Id == 0)
                {
                    MyDbObject[Table.Portfolios.CreatedBy].Value = owner.Id;
                }
                return Save();
            }

            public bool MovePortfolioItems(IList<int> itemIds, MoveDirection direction, IPortfolioItem targetItem)
            {
                List<IPortfolioItem> ordered = new List<IPortfolioItem>();
                for (int i = 0; i < Items.Count; i++) ordered.Add(Items[i]);
                List<IPortfolioItem> moved = ordered.Where(item => itemIds.Contains(item.Id)).ToList();
                if (moved.Count == 0 || targetItem == null || moved.Any(item => item.Id == targetItem.Id)) return false;

                ordered.RemoveAll(moved.Contains);
                int index = ordered.FindIndex(item => item.Id == targetItem.Id);
                if (index < 0) return false;
                ordered.InsertRange(direction == MoveDirection.Before ? index : index + 1, moved);

                Items.Clear();
                for (int i = 0; i < ordered.Count; i++)
                {
                    Items.Add(ordered[i]);
                    if (ordered[i].Order != i + 1 && !ordered[i].ChangeOrder(i + 1))
                    {
                        SetException(ordered[i].LastException);
                        return false;
                    }
                }
                return true;
            }

            public IPortfolio CopyTo(ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report)
            {
                if (adaptor.TargetContext == null || adaptor.TargetContext.Survey == null)
                {
                    SetException(new CouldNotCopyTargetSurveyUndefinedException(this), true);
                    report.AppendTitle("Copy of the portfolio error");
                    report.Append(LastException.Message);
                    return null;
                }

                report.AppendTitle("Copy the portfolio '" + Name + "' in the survey '" + adaptor.TargetContext.Survey.Name + "'...");
                Portfolio copy = new Portfolio(adaptor.TargetContext)
                {
                    Name = Name,
                    ApplyTo = ApplyTo,
                    SurveyId = adaptor.TargetContext.Survey.Id,
                    Settings = new PortfolioSettings(LoadXml(Settings.ToXml()))
                };
                if (!copy.Save(adaptor.TargetContext.User))
                {
                    report.Append(copy.LastException != null ? copy.LastException.Message : "The portfolio could not be saved");
                    return null;
                }

                foreach (IPortfolioItem item in Items)
                {
                    IPortfolioItem itemCopy = item.CopyTo(copy.Id, adaptor, map, report);
                    if (itemCopy != null) copy.Items.Add(itemCopy);
                }
                return copy;
            }

            public string ToXml()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<" + XmlPortfolio + " ID=\"" + Id + "\" Name=\"" + Converter.HTMLEncode(Name) + "\">");
                sb.Append(Settings.ToXml());
                sb.Append(Items.ToXml());
                sb.Append("</" + XmlPortfolio + ">");
                return sb.ToString();
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            public string ToJSON(bool verbose)
            {
                return ToJSON(new JSONPortfolioSettings(verbose));
            }

            public string ToJSON(JSONPortfolioSettings jsonSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("md5", GetMd5());
                builder.Append("permission", GetPermission());
                builder.Append("resharing", GetResharingPermission());
                if (jsonSettings.Verbose)
                {
                    builder.Append("items", Items.ToJSON(jsonSettings), false);
                }
                builder.CloseObject();
                return builder.ToString();
            }

            public IExportDataTableCollection ToDataTableCollection(IPortfolioExportOptions options, ExportSettings exportSettings = null)
            {
                IExportDataTableCollection tables = ExportDataTableFactory.GetDataTableCollection(Name);
                foreach (IPortfolioItem item in Items)
                {
                    IExportDataTableCollection itemTables = item.ToDataTableCollection(options, exportSettings);
                    if (itemTables == null) continue;
                    foreach (IExportDataTable table in itemTables)
                    {
                        tables.Add(table);
                    }
                }
                return tables;
            }

            public IUserSharingCollection GetSharings()
            {
                return GetSharings(false);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, false);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, false);
            }
        }

        #endregion

        #region Items

        private sealed class PortfolioItemCollection : BasicListBase<IPortfolioItem>, IPortfolioItemCollection
        {
            public string ToXml()
            {
                StringBuilder sb = new StringBuilder("<" + XmlItems + ">");
                foreach (IPortfolioItem item in this)
                {
                    sb.Append(item.ToXml());
                }
                return sb.Append("</" + XmlItems + ">").ToString();
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            public string ToJSON(JSONPortfolioSettings jsonSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolioItem item in this)
                {
                    builder.Append(item.ToJSON(jsonSettings));
                }
                return builder.ToString();
            }
        }

        private sealed class PortfolioItem : DbObjectBase, IPortfolioItem
        {
            private IXTabDefinition _definition;
            private IRawDataDefinition _rawDataDefinition;
            private string _sectionPageContent;

            public PortfolioItem(IContext context) : base(context, Table.PortfolioItems)
            {
                Init();
                LoadingOptions = new PortfolioItemLoadingOptions();
                _sectionPageContent = string.Empty;
            }

            public PortfolioItem(IContext context, DbObjectComposite dbObject) : base(context, Table.PortfolioItems)
            {
                Init(dbObject);
                LoadingOptions = new PortfolioItemLoadingOptions(LoadXml(MyDbObject[Table.PortfolioItems.LoadingOptions].ValueAsString));
            }

            /// <summary>
            /// The stored definition is read on first use, in the item's own context.
            /// </summary>
            public IXTabDefinition Definition
            {
                get
                {
                    if (_definition == null && Type == ePortfolioItemType.CrossTab)
                    {
                        XmlNode node = LoadXml(GetXmlDefinition());
                        if (node != null)
                        {
                            _definition = XTabFactory.GetDefinition(Context, node, LoadingOptions, XTabFactory.GetDefinitionContext(Context));
                            _definition.PortfolioItemName = Name;
                        }
                    }
                    return _definition;
                }
                set { _definition = value; }
            }

            public IRawDataDefinition RawDataDefinition
            {
                get
                {
                    if (_rawDataDefinition == null && Type == ePortfolioItemType.RawData)
                    {
                        XmlNode node = LoadXml(GetXmlDefinition());
                        if (node != null)
                        {
                            _rawDataDefinition = RawDataFactory.GetDefinition(Context, node, LoadingOptions, XTabFactory.GetDefinitionContext(Context));
                            _rawDataDefinition.PortfolioItemName = Name;
                        }
                    }
                    return _rawDataDefinition;
                }
                set { _rawDataDefinition = value; }
            }

            public string SectionPageContent
            {
                get
                {
                    if (_sectionPageContent == null)
                    {
                        XmlNode node = Type == ePortfolioItemType.SectionPage ? LoadXml(GetXmlDefinition()) : null;
                        _sectionPageContent = node != null ? node.InnerText : string.Empty;
                    }
                    return _sectionPageContent;
                }
                set { _sectionPageContent = value; }
            }

            public string GetXmlDefinition()
            {
                return MyDbObject[Table.PortfolioItems.Definition].ValueAsString;
            }

            public IPortfolioItemLoadingOptions LoadingOptions { get; set; }

            public int PortfolioId
            {
                get { return MyDbObject[Table.PortfolioItems.PortfolioId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioItems.PortfolioId].Value = value; }
            }

            public ePortfolioItemType Type
            {
                get { return (ePortfolioItemType)MyDbObject[Table.PortfolioItems.Type].ValueAsInt; }
                set { MyDbObject[Table.PortfolioItems.Type].Value = (int)value; }
            }

            public int SurveyId
            {
                get { return MyDbObject[Table.PortfolioItems.SurveyId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioItems.SurveyId].Value = value; }
            }

            public int Order
            {
                get { return MyDbObject[Table.PortfolioItems.Order].ValueAsInt; }
            }

            public bool ChangeOrder(int order)
            {
                MyDbObject[Table.PortfolioItems.Order].Value = order;
                return Id == 0 || base.Save();
            }

            public string GetKey()
            {
                return Table.PortfolioItems.InternalEntityName + "-" + Id;
            }

            public bool Save(IXTabDefinitionContext context)
            {
                string definition;
                switch (Type)
                {
                    case ePortfolioItemType.CrossTab:
                        definition = Definition != null ? Definition.ToXml(ref context) : string.Empty;
                        break;
                    case ePortfolioItemType.RawData:
                        definition = RawDataDefinition != null ? RawDataDefinition.ToXml() : string.Empty;
                        break;
                    case ePortfolioItemType.SectionPage:
                        definition = "<" + XmlSectionPage + "><![CDATA[" + SectionPageContent + "]]></" + XmlSectionPage + ">";
                        break;
                    default:
                        definition = string.Empty;
                        break;
                }
                MyDbObject[Table.PortfolioItems.Definition].Value = definition;
                MyDbObject[Table.PortfolioItems.LoadingOptions].Value = LoadingOptions.ToXml();
                MyDbObject[Table.PortfolioItems.Version].Value = CurrentVersion;
                if (Id == 0 && Order == 0)
                {
                    MyDbObject[Table.PortfolioItems.Order].Value = new Portfolio(Context, PortfolioId).Items.Count + 1;
                }
                return Save();
            }

            public string ToXml()
            {
                return "<Item ID=\"" + Id + "\" Name=\"" + Converter.HTMLEncode(Name) + "\" Type=\"" + (int)Type + "\" Order=\"" + Order + "\">" +
                       LoadingOptions.ToXml() + GetXmlDefinition() + "</Item>";
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            public string ToJSON(JSONPortfolioSettings jsonSettings)
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("type", (int)Type);
                builder.Append("order", Order);
                builder.Append("portfolioId", PortfolioId);
                builder.Append("md5", GetMd5());
                if (jsonSettings.Verbose)
                {
                    switch (Type)
                    {
                        case ePortfolioItemType.CrossTab:
                            if (Definition != null) builder.Append("definition", Definition.ToJSON(jsonSettings.QuestionSettings), false);
                            break;
                        case ePortfolioItemType.RawData:
                            if (RawDataDefinition != null) builder.Append("definition", RawDataDefinition.ToJSON(jsonSettings.QuestionSettings), false);
                            break;
                        case ePortfolioItemType.SectionPage:
                            builder.Append("definition", SectionPageContent);
                            break;
                    }
                }
                builder.CloseObject();
                return builder.ToString();
            }

            public IExportDataTableCollection ToDataTableCollection(IPortfolioExportOptions options, ExportSettings exportSettings = null, IRawDataSettings rawDataSettings = null)
            {
                if (exportSettings == null) exportSettings = new ExportSettings();
                switch (Type)
                {
                    case ePortfolioItemType.CrossTab:
                        if (Definition == null) return null;
                        if (options != null)
                        {
                            if (options.Rows != null) Definition.QuestionsInRow = options.Rows;
                            if (options.Columns != null) Definition.QuestionsInColumn = options.Columns;
                            if (options.Edges != null) Definition.QuestionsInEdge = options.Edges;
                            if (options.Waves != null) Definition.Waves = options.Waves;
                        }
                        IXTab xtab = XTabFactory.GetXTab(Context, Definition);
                        if (!xtab.Execute())
                        {
                            SetException(xtab.LastException);
                            return null;
                        }
                        return xtab.Pages.ToDataTableCollection(exportSettings);
                    case ePortfolioItemType.RawData:
                        if (RawDataDefinition == null) return null;
                        IRawData rawData = RawDataFactory.GetRawData(Context, RawDataDefinition, rawDataSettings ?? RawDataFactory.GetRawDataSettings());
                        if (!rawData.Execute())
                        {
                            SetException(rawData.LastException);
                            return null;
                        }
                        IExportDataTableCollection tables = ExportDataTableFactory.GetDataTableCollection(Name);
                        tables.Add(rawData.Result.ResultToDataTable(exportSettings, Name));
                        return tables;
                    default:
                        return null;
                }
            }

            public IPortfolioItem CopyTo(int targetPortfolioId, ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report)
            {
                report.AppendTitle("Copy the portfolio item '" + Name + "'...");
                PortfolioItem copy = new PortfolioItem(adaptor.TargetContext)
                {
                    Name = Name,
                    PortfolioId = targetPortfolioId,
                    SurveyId = adaptor.TargetContext.Survey.Id,
                    Type = Type,
                    LoadingOptions = LoadingOptions.Clone(),
                    SectionPageContent = SectionPageContent
                };
                IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(adaptor.TargetContext);
                XmlNode node = LoadXml(GetXmlDefinition());
                if (node != null && Type == ePortfolioItemType.CrossTab)
                {
                    copy.Definition = XTabFactory.GetDefinition(adaptor.TargetContext, node, LoadingOptions, ref definitionContext, ref report);
                }
                else if (node != null && Type == ePortfolioItemType.RawData)
                {
                    copy.RawDataDefinition = RawDataFactory.GetDefinition(adaptor.TargetContext, node, LoadingOptions, definitionContext);
                }
                if (!copy.Save(definitionContext))
                {
                    report.Append(copy.LastException != null ? copy.LastException.Message : "The portfolio item could not be saved");
                    return null;
                }
                return copy;
            }

            public IPortfolioItem Clone()
            {
                return new PortfolioItem(Context, MyDbObject.Clone())
                {
                    LoadingOptions = LoadingOptions.Clone(),
                    Definition = _definition != null ? _definition.Clone() : null,
                    RawDataDefinition = _rawDataDefinition != null ? _rawDataDefinition.Clone() : null,
                    SectionPageContent = _sectionPageContent
                };
            }
        }

        #endregion

        #region Settings and options

        private sealed class PortfolioSettings : IPortfolioSettings
        {
            public PortfolioSettings(XmlNode node)
            {
                XmlNode export = node != null && node.FirstChild != null ? node.FirstChild : null;
                ExportOptions = export != null ? MergeOptionsFactory.GetExportOptions(export) : MergeOptionsFactory.GetExportOptions();
            }

            public IMergeOptionsExport ExportOptions { get; set; }
            public Exception LastException { get; private set; }

            public string ToXml()
            {
                return "<" + XmlSettings + ">" + ExportOptions.ToXml() + "</" + XmlSettings + ">";
            }
        }

        private sealed class PortfolioItemLoadingOptions : IPortfolioItemLoadingOptions
        {
            private readonly Dictionary<string, ePortfolioItemLoadingType> _options = new Dictionary<string, ePortfolioItemLoadingType>
            {
                { ePortfolioItemLoadingTypeItem.SUBPOPULATION, ePortfolioItemLoadingType.Dynamic },
                { ePortfolioItemLoadingTypeItem.CALCULATED_QUESTION, ePortfolioItemLoadingType.Dynamic },
                { ePortfolioItemLoadingTypeItem.XTAB_SETTINGS, ePortfolioItemLoadingType.Dynamic },
                { ePortfolioItemLoadingTypeItem.TAB_STYLE, ePortfolioItemLoadingType.Dynamic },
                { ePortfolioItemLoadingTypeItem.CHART_TEMPLATE, ePortfolioItemLoadingType.Dynamic }
            };

            public PortfolioItemLoadingOptions()
            {
            }

            public PortfolioItemLoadingOptions(XmlNode node)
            {
                if (node == null) return;
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    ePortfolioItemLoadingType value;
                    if (Enum.TryParse(attribute.Value, out value)) _options[attribute.Name] = value;
                }
            }

            public ePortfolioItemLoadingType this[string portfolioItemLoadingTypeItem]
            {
                get
                {
                    ePortfolioItemLoadingType value;
                    return _options.TryGetValue(portfolioItemLoadingTypeItem, out value) ? value : ePortfolioItemLoadingType.Dynamic;
                }
                set { _options[portfolioItemLoadingTypeItem] = value; }
            }

            public bool Contains(string portfolioItemLoadingTypeItem)
            {
                return _options.ContainsKey(portfolioItemLoadingTypeItem);
            }

            public void Update(string key, ePortfolioItemLoadingType value)
            {
                _options[key] = value;
            }

            public IEnumerator<KeyValuePair<string, ePortfolioItemLoadingType>> GetEnumerator()
            {
                return _options.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public string ToXml()
            {
                StringBuilder sb = new StringBuilder("<" + XmlLoadingOptions);
                foreach (KeyValuePair<string, ePortfolioItemLoadingType> option in _options)
                {
                    sb.Append(" " + option.Key + "=\"" + option.Value + "\"");
                }
                return sb.Append("/>").ToString();
            }

            public IPortfolioItemLoadingOptions Clone()
            {
                PortfolioItemLoadingOptions clone = new PortfolioItemLoadingOptions();
                foreach (KeyValuePair<string, ePortfolioItemLoadingType> option in _options)
                {
                    clone._options[option.Key] = option.Value;
                }
                return clone;
            }
        }

        private sealed class PortfolioExportOptions : IPortfolioExportOptions
        {
            public IQuestionCollection Rows { get; set; }
            public IQuestionCollection Columns { get; set; }
            public IQuestionCollection Edges { get; set; }
            public IList<int> SubPopulationIds { get; set; }
            public IWaveCollection Waves { get; set; }
        }

        #endregion
    }
}
