/*
 * Builds and stores survey portfolios: a static factory hands out private implementations of
 * portfolios, their ordered items (cross-tabs, raw data tables and section pages), public
 * portfolio links with their per-entity selection rules, link layouts, link themes and encrypted
 * tokens. Reads go through QueryFactory queries, and each row is wrapped in a DbObjectComposite
 * that the private classes keep as their field store and write back through DbObjectBase.Save. A
 * portfolio loads its items when it is built, and each item parses its stored definition XML only
 * when first asked for it. Saving an item serializes the in-memory definition back into that
 * column. A link loads six entity rule sets and its resources when its id is positive, and on save
 * it rewrites their rows by deleting and re-inserting them after the link row itself is written.
 */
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
using VelsaTix.Security.Cryptography;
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
        /// <summary>
        /// Written to the Version column of each portfolio and item on every save; nothing in this
        /// class reads it back, so it only tags rows with the format they were written in.
        /// </summary>
        public const int CurrentVersion = 1;
        /// <summary>
        /// Element names written by the ToXml methods; the readers here go by position
        /// (PortfolioSettings takes the first child) and by attributes (loading options), not by
        /// these names.
        /// </summary>
        private const string XmlPortfolio = "Portfolio";
        private const string XmlItems = "Items";
        private const string XmlSettings = "Settings";
        private const string XmlLoadingOptions = "LoadingOptions";
        private const string XmlSectionPage = "SectionPage";

        /// <summary>
        /// A new, unsaved portfolio with no items and default export settings; nothing is read from
        /// the database.
        /// </summary>
        public static IPortfolio GetPortfolio(IContext context)
        {
            return new Portfolio(context);
        }

        /// <summary>
        /// Loads the portfolio row by id, then its non-deleted items in Order.
        /// </summary>
        public static IPortfolio GetPortfolio(IContext context, int portfolioId)
        {
            return new Portfolio(context, portfolioId);
        }

        /// <summary>
        /// Wraps a row that was already read, as GetCollection does, and then still queries that
        /// portfolio's items, so each call costs one item query.
        /// </summary>
        public static IPortfolio GetPortfolio(IContext context, DbObjectComposite dbObject)
        {
            return new Portfolio(context, dbObject);
        }

        /// <summary>
        /// A new item with all-Dynamic loading options and empty section page text; it gets an
        /// Order when it is first saved through Save(IXTabDefinitionContext).
        /// </summary>
        public static IPortfolioItem GetPortfolioItem(IContext context)
        {
            return new PortfolioItem(context);
        }

        /// <summary>
        /// Loads one item row by id; its definition stays unparsed until Definition,
        /// RawDataDefinition or SectionPageContent is read.
        /// </summary>
        public static IPortfolioItem GetPortfolioItem(IContext context, int portfolioItemId)
        {
            return new PortfolioItem(context, new DbObjectComposite(context, Table.PortfolioItems, portfolioItemId));
        }

        /// <summary>
        /// Every one of the five known options starts as Dynamic.
        /// </summary>
        public static IPortfolioItemLoadingOptions GetPortfolioItemLoadingOptions()
        {
            return new PortfolioItemLoadingOptions();
        }

        /// <summary>
        /// Starts from the all-Dynamic defaults and overrides them with each attribute of node
        /// whose value parses as the enum; a null node keeps the defaults.
        /// </summary>
        public static IPortfolioItemLoadingOptions GetPortfolioItemLoadingOptions(XmlNode node)
        {
            return new PortfolioItemLoadingOptions(node);
        }

        /// <summary>
        /// All question collections and the waves start null, which item export reads as keeping
        /// each definition's own; SubPopulationIds starts as an empty list.
        /// </summary>
        public static IPortfolioExportOptions GetExportOptions()
        {
            return new PortfolioExportOptions();
        }

        /// <summary>
        /// Built from a DbObjectComposite with no reader, so there is no stored row behind it;
        /// while its Id is not positive the link constructor loads no entity rules or resources.
        /// </summary>
        public static IPortfolioLink GetPortfolioLink(IContext context)
        {
            return new PortfolioLink(context, new DbObjectComposite(context, Table.PortfolioLinks, (IDataReader)null));
        }

        /// <summary>
        /// Loads the link row by id; the constructor then runs the entity and resource queries for
        /// that id.
        /// </summary>
        public static IPortfolioLink GetPortfolioLink(IContext context, int portfolioLinkId)
        {
            return new PortfolioLink(context, new DbObjectComposite(context, Table.PortfolioLinks, portfolioLinkId));
        }

        /// <summary>
        /// The link of a public link id (the one handed out in URLs), or null when no link has it.
        /// </summary>
        public static IPortfolioLink GetPortfolioLink(IContext context, string linkId)
        {
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(
                "SELECT * FROM " + Table.PortfolioLinks.TableName + " WHERE " + Table.PortfolioLinks.LinkId + "=@linkId AND " + Table.PortfolioLinks.IsDeleted + "=0",
                new Hashtable { { "@linkId", linkId } });
            // A null reader means the query failed, and that also ends in null, the same as an
            // unknown id.
            if (reader == null) return null;
            // Only the first matching row is used; deleted links are already excluded by the
            // query.
            IPortfolioLink link = reader.Read() ? new PortfolioLink(context, new DbObjectComposite(context, Table.PortfolioLinks, reader)) : null;
            reader.Close();
            return link;
        }

        /// <summary>
        /// Loads one layout row by id.
        /// </summary>
        public static IPortfolioLinkLayout GetLayout(IContext context, int layoutId)
        {
            return new PortfolioLinkLayout(context, new DbObjectComposite(context, Table.PortfolioLinksLayouts, layoutId));
        }

        /// <summary>
        /// The portfolios of the context's survey that its user owns or shares.
        /// </summary>
        public static IPortfolioCollection GetCollection(IContext context)
        {
            PortfolioCollection portfolios = new PortfolioCollection();
            // A missing context, user or survey gives an empty collection rather than null, so the
            // caller can enumerate the result either way.
            if (context == null || context.User == null || context.Survey == null) return portfolios;
            // The shared-visibility SQL comes from GetSharedSqlString and is run without
            // parameters; the null makes Read pick the parameterless GetReader overload.
            Read(context, Table.Portfolios, DbObjectCollectionBase.GetSharedSqlString(Table.Portfolios, context.User, context.Survey.Id), null,
                 dbObject => portfolios.Add(new Portfolio(context, dbObject)));
            return portfolios;
        }

        public static IPortfolioLinkCollection GetPortfolioLinkCollection(IContext context)
        {
            PortfolioLinkCollection links = new PortfolioLinkCollection();
            // Links are filtered by survey only, not by user, ordered by name, and deleted ones
            // are left out.
            if (context == null || context.Survey == null) return links;
            Read(context, Table.PortfolioLinks,
                 "SELECT * FROM " + Table.PortfolioLinks.TableName + " WHERE " + Table.PortfolioLinks.SurveyId + "=@surveyId AND " + Table.PortfolioLinks.IsDeleted + "=0 ORDER BY " + Table.PortfolioLinks.Name,
                 new Hashtable { { "@surveyId", context.Survey.Id } },
                 dbObject => links.Add(new PortfolioLink(context, dbObject)));
            return links;
        }

        public static IPortfolioLinkLayoutCollection GetLayoutCollection(IContext context)
        {
            PortfolioLinkLayoutCollection layouts = new PortfolioLinkLayoutCollection();
            // Layouts are not tied to a survey or user: every non-deleted layout is returned,
            // ordered by name. The empty Hashtable, unlike null, selects the parameterised
            // GetReader overload.
            Read(context, Table.PortfolioLinksLayouts,
                 "SELECT * FROM " + Table.PortfolioLinksLayouts.TableName + " WHERE " + Table.PortfolioLinksLayouts.IsDeleted + "=0 ORDER BY " + Table.PortfolioLinksLayouts.Name,
                 new Hashtable(),
                 dbObject => layouts.Add(new PortfolioLinkLayout(context, dbObject)));
            return layouts;
        }

        public static IPortfolioLinkResource GetPortfolioLinkResource(IContext context)
        {
            // A plain in-memory resource; nothing reaches the database until the resource
            // collection that holds it is saved.
            return new PortfolioLinkResource();
        }

        public static IPortfolioLinkTheme GetTheme(IContext context)
        {
            // A theme with no stored row, built the same way as the empty link in
            // GetPortfolioLink(IContext).
            return new PortfolioLinkTheme(context, new DbObjectComposite(context, Table.PortfolioLinksThemes, (IDataReader)null));
        }

        public static IPortfolioLinkTheme GetTheme(IContext context, int themeId)
        {
            // Loads one theme row by id.
            return new PortfolioLinkTheme(context, new DbObjectComposite(context, Table.PortfolioLinksThemes, themeId));
        }

        /// <summary>
        /// The link themes that the context's user owns or shares.
        /// </summary>
        public static IPortfolioLinkThemeCollection GetThemes(IContext context)
        {
            PortfolioLinkThemeCollection themes = new PortfolioLinkThemeCollection();
            // Unlike GetCollection this only needs a user, because themes are not filtered by
            // survey.
            if (context == null || context.User == null) return themes;
            Read(context, Table.PortfolioLinksThemes, DbObjectCollectionBase.GetSharedSqlString(Table.PortfolioLinksThemes, context.User), null,
                 dbObject => themes.Add(new PortfolioLinkTheme(context, dbObject)));
            return themes;
        }

        /// <summary>
        /// Row loop shared by the collection getters: runs the query, wraps each row in a
        /// DbObjectComposite for table and hands it to add. A null parameter set picks the
        /// parameterless GetReader. A null reader from a failed query adds nothing and records
        /// nothing, so the caller just sees an empty collection.
        /// </summary>
        private static void Read(IContext context, ITableSchemaEntity table, string sql, IDictionary parameters, Action<DbObjectComposite> add)
        {
            Query query = QueryFactory.GetQuery();
            IDataReader reader = parameters == null ? query.GetReader(sql) : query.GetReader(sql, parameters);
            if (reader == null) return;
            while (reader.Read())
            {
                add(new DbObjectComposite(context, table, reader));
            }
            reader.Close();
        }

        /// <summary>
        /// Parses stored XML text and returns its root element, or null for null or empty text.
        /// Malformed text makes XmlDocument.LoadXml throw an XmlException, which passes on to the
        /// caller of any lazy getter or constructor that uses this.
        /// </summary>
        private static XmlNode LoadXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        #region Portfolio

        /// <summary>
        /// A portfolio row plus its item list and settings. The item list is filled by Load from
        /// the items table. Save writes the settings and version into the row and does not touch
        /// the items, which are each saved through their own Save.
        /// </summary>
        private sealed class Portfolio : DbObjectBase, IPortfolio
        {
            /// <summary>
            /// Unsaved portfolio: the parameterless Init, an empty item list and default settings,
            /// with no query.
            /// </summary>
            public Portfolio(IContext context) : base(context, Table.Portfolios)
            {
                PermissionKey = "portfolios";
                Init();
                Items = new PortfolioItemCollection();
                Settings = new PortfolioSettings(null);
            }

            public Portfolio(IContext context, int portfolioId) : base(context, Table.Portfolios)
            {
                PermissionKey = "portfolios";
                Init(portfolioId);
                Load();
            }

            public Portfolio(IContext context, DbObjectComposite dbObject) : base(context, Table.Portfolios)
            {
                PermissionKey = "portfolios";
                Init(dbObject);
                Load();
            }

            /// <summary>
            /// Rebuilds Settings from the stored XML and, for a saved portfolio, reads its
            /// non-deleted items ordered by Order. For Id 0 the items stay empty and no item query
            /// runs.
            /// </summary>
            private void Load()
            {
                // Empty stored settings make LoadXml return null, and PortfolioSettings then
                // starts from default export options.
                Settings = new PortfolioSettings(LoadXml(MyDbObject[Table.Portfolios.Settings].ValueAsString));
                Items = new PortfolioItemCollection();
                if (Id == 0) return;

                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(
                    "SELECT * FROM " + Table.PortfolioItems.TableName +
                    " WHERE " + Table.PortfolioItems.PortfolioId + "=@portfolioId AND " + Table.PortfolioItems.IsDeleted + "=0" +
                    " ORDER BY " + Table.PortfolioItems.Order,
                    new Hashtable { { "@portfolioId", Id } });
                // A failed item query is recorded through SetException and leaves Items empty
                // instead of throwing.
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

            /// <summary>
            /// InternalEntityName, a hyphen and the id; an unsaved portfolio's key ends in -0, so
            /// keys of different unsaved portfolios are equal.
            /// </summary>
            public string GetKey()
            {
                return Table.Portfolios.InternalEntityName + "-" + Id;
            }

            public override bool Save()
            {
                // Settings are serialized into their column and CurrentVersion is stamped before
                // the row is written, so a successful save stores the settings as they are in
                // memory.
                MyDbObject[Table.Portfolios.Settings].Value = Settings.ToXml();
                MyDbObject[Table.Portfolios.Version].Value = CurrentVersion;
                // Captured before base.Save, so the new-row check reflects the state before the
                // row is written.
                bool isNew = Id == 0;
                if (!base.Save()) return false;
                // Only a newly created portfolio gets the context's default sharing; saving an
                // existing one leaves its sharing as it is.
                if (isNew && Context != null && Context.User != null)
                {
                    SaveSharing(UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase());
                }
                return true;
            }

            /// <summary>
            /// Sets the creator only on a portfolio with no id yet; for an existing portfolio owner
            /// is ignored and this is a plain Save.
            /// </summary>
            public bool Save(IUser owner)
            {
                if (owner != null && Id == 0)
                {
                    MyDbObject[Table.Portfolios.CreatedBy].Value = owner.Id;
                }
                return Save();
            }

            /// <summary>
            /// Moves the items listed in itemIds to just before or after targetItem and renumbers
            /// the Order of every item from 1. Moved items keep their current relative order, not
            /// the order of itemIds. Example: orders A1 B2 C3 D4, move {A} after C: removing gives
            /// B C D, C sits at index 1, inserting at 2 gives B C A D, so B, C and A are saved with
            /// orders 1, 2 and 3 while D keeps 4 and is not written.
            /// </summary>
            public bool MovePortfolioItems(IList<int> itemIds, MoveDirection direction, IPortfolioItem targetItem)
            {
                List<IPortfolioItem> ordered = new List<IPortfolioItem>();
                for (int i = 0; i < Items.Count; i++) ordered.Add(Items[i]);
                List<IPortfolioItem> moved = ordered.Where(item => itemIds.Contains(item.Id)).ToList();
                // Nothing to move, no target, or a target that is itself being moved: Items is
                // left as it was and false is returned.
                if (moved.Count == 0 || targetItem == null || moved.Any(item => item.Id == targetItem.Id)) return false;

                ordered.RemoveAll(moved.Contains);
                int index = ordered.FindIndex(item => item.Id == targetItem.Id);
                // The target is not in this portfolio; Items is still untouched at this point.
                if (index < 0) return false;
                ordered.InsertRange(direction == MoveDirection.Before ? index : index + 1, moved);

                // From here Items is rebuilt in the new order. An item is only written when its
                // Order really changes, and an unsaved item (Id 0) just takes the new value in
                // memory through ChangeOrder.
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

            /// <summary>
            /// Copies this portfolio into the adaptor's target survey: first the portfolio row with
            /// the same name, ApplyTo and settings, saved with the target user as creator, then
            /// each item through PortfolioItem.CopyTo. Items that fail to copy are left out with
            /// their messages in report, and the copy is still returned. Null comes back only when
            /// there is no target survey or the portfolio row can't be saved.
            /// </summary>
            public IPortfolio CopyTo(ISyvonixScriptAdapator adaptor, TalraRelsEquivalenceMap map, IPortfolioReport report)
            {
                // Checked before anything is written, so a missing target creates nothing; the
                // exception message also goes into report.
                if (adaptor.TargetContext == null || adaptor.TargetContext.Survey == null)
                {
                    SetException(new CouldNotCopyTargetSurveyUndefinedException(this), true);
                    report.AppendTitle("Copy of the portfolio error");
                    report.Append(LastException.Message);
                    return null;
                }

                report.AppendTitle("Copy the portfolio '" + Name + "' in the survey '" + adaptor.TargetContext.Survey.Name + "'...");
                // Settings are copied by writing them to XML and parsing that back, so the copy
                // gets its own export options object instead of sharing this one.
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

                // Items are copied in Order. Each copy is a new item with Order 0, so its Save
                // gives it the target portfolio's stored item count plus one: 1 for the first
                // copied item, 2 for the second, and so on as each is saved.
                foreach (IPortfolioItem item in Items)
                {
                    IPortfolioItem itemCopy = item.CopyTo(copy.Id, adaptor, map, report);
                    if (itemCopy != null) copy.Items.Add(itemCopy);
                }
                return copy;
            }

            /// <summary>
            /// Produces a Portfolio element with ID and encoded Name attributes that holds the
            /// Settings element and then the Items element; each item brings its stored definition
            /// XML as it is.
            /// </summary>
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

            /// <summary>
            /// Id, name, md5, permission and resharing are always written; the items are added only
            /// when jsonSettings.Verbose, with the same settings, so their definitions are included
            /// as well.
            /// </summary>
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

            /// <summary>
            /// One export table collection named after the portfolio, holding every table of every
            /// item in item order. Items that return null add nothing: section pages, items with no
            /// definition and items whose run failed, whose exception is then recorded on the item.
            /// </summary>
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

            /// <summary>
            /// Portfolios pass false to the base sharing methods, while PortfolioLinkTheme passes
            /// true.
            /// </summary>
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

        /// <summary>
        /// Item list that serializes to one Items element, or to a JSON sequence of its items in
        /// list order.
        /// </summary>
        private sealed class PortfolioItemCollection : BasicListBase<IPortfolioItem>, IPortfolioItemCollection
        {
            /// <summary>
            /// Item elements in list order inside one Items element; an empty list gives an empty
            /// Items element.
            /// </summary>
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

        /// <summary>
        /// One portfolio item row. Its Definition column holds the serialized cross-tab, raw data
        /// definition or section page, parsed lazily into one of three cached fields according to
        /// Type. Save(IXTabDefinitionContext) writes whichever of them matches Type back to that
        /// column.
        /// </summary>
        private sealed class PortfolioItem : DbObjectBase, IPortfolioItem
        {
            /// <summary>
            /// Cached parse of the Definition column for cross-tab items; null until first read,
            /// and it stays null while the column is empty.
            /// </summary>
            private IXTabDefinition _definition;
            private IRawDataDefinition _rawDataDefinition;
            /// <summary>
            /// Null means the section page text has not been read yet; the unsaved-item constructor
            /// sets empty text, so a new item doesn't try to parse the column.
            /// </summary>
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
                // Loading options come from their own column; empty stored text keeps the
                // all-Dynamic defaults.
                LoadingOptions = new PortfolioItemLoadingOptions(LoadXml(MyDbObject[Table.PortfolioItems.LoadingOptions].ValueAsString));
            }

            /// <summary>
            /// The stored definition is read on first use, in the item's own context.
            /// </summary>
            public IXTabDefinition Definition
            {
                get
                {
                    // Parsed only for cross-tab items. An empty column leaves the field null, so
                    // the parse is tried again on every read.
                    if (_definition == null && Type == ePortfolioItemType.CrossTab)
                    {
                        XmlNode node = LoadXml(GetXmlDefinition());
                        if (node != null)
                        {
                            // Parsed in this item's own context with a fresh definition context.
                            // The item name is copied onto the definition at parse time, so
                            // renaming the item later does not reach a definition that is already
                            // parsed.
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
                    // Same lazy scheme as Definition, for raw data items.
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
                    // Only a section page item's stored XML is read; for any other type the
                    // content becomes empty text. The page text is the inner text of the stored
                    // element, which Save writes as a CDATA section.
                    if (_sectionPageContent == null)
                    {
                        XmlNode node = Type == ePortfolioItemType.SectionPage ? LoadXml(GetXmlDefinition()) : null;
                        _sectionPageContent = node != null ? node.InnerText : string.Empty;
                    }
                    return _sectionPageContent;
                }
                set { _sectionPageContent = value; }
            }

            /// <summary>
            /// Returns the raw stored text, not the in-memory definition, so changes made since the
            /// last save are not reflected in it.
            /// </summary>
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
                // Stored as the enum's integer value; a number that matches no case below falls to
                // the default branches of Save, ToJSON and ToDataTableCollection.
                get { return (ePortfolioItemType)MyDbObject[Table.PortfolioItems.Type].ValueAsInt; }
                set { MyDbObject[Table.PortfolioItems.Type].Value = (int)value; }
            }

            public int SurveyId
            {
                get { return MyDbObject[Table.PortfolioItems.SurveyId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioItems.SurveyId].Value = value; }
            }

            /// <summary>
            /// There is no setter: Order changes through ChangeOrder, and a new item gets one on
            /// its first Save.
            /// </summary>
            public int Order
            {
                get { return MyDbObject[Table.PortfolioItems.Order].ValueAsInt; }
            }

            /// <summary>
            /// Sets the new order and writes the row at once for a saved item; an unsaved item only
            /// keeps the value in memory and reports success.
            /// </summary>
            public bool ChangeOrder(int order)
            {
                MyDbObject[Table.PortfolioItems.Order].Value = order;
                return Id == 0 || base.Save();
            }

            public string GetKey()
            {
                return Table.PortfolioItems.InternalEntityName + "-" + Id;
            }

            /// <summary>
            /// Serializes the definition that matches Type into the Definition column, along with
            /// the loading options and version, then writes the row. Reading Definition or
            /// RawDataDefinition here triggers the lazy parse, so an item whose definition was
            /// never touched is re-serialized from its own stored XML.
            /// </summary>
            public bool Save(IXTabDefinitionContext context)
            {
                string definition;
                switch (Type)
                {
                    case ePortfolioItemType.CrossTab:
                        // ToXml takes the context by reference; CopyTo passes the same definition
                        // context it used to rebuild the definition.
                        definition = Definition != null ? Definition.ToXml(ref context) : string.Empty;
                        break;
                    case ePortfolioItemType.RawData:
                        definition = RawDataDefinition != null ? RawDataDefinition.ToXml() : string.Empty;
                        break;
                    case ePortfolioItemType.SectionPage:
                        // The page text is wrapped in CDATA so any markup in it is stored as text;
                        // SectionPageContent reads it back through InnerText.
                        definition = "<" + XmlSectionPage + "><![CDATA[" + SectionPageContent + "]]></" + XmlSectionPage + ">";
                        break;
                    default:
                        // An unknown type stores empty text, which loads back as a null
                        // definition.
                        definition = string.Empty;
                        break;
                }
                MyDbObject[Table.PortfolioItems.Definition].Value = definition;
                MyDbObject[Table.PortfolioItems.LoadingOptions].Value = LoadingOptions.ToXml();
                MyDbObject[Table.PortfolioItems.Version].Value = CurrentVersion;
                // A new item with no order goes to the end: the portfolio is loaded again from the
                // database to count its non-deleted items, so with 3 stored items the new one gets
                // Order 4. Items that were only added in memory are not counted.
                if (Id == 0 && Order == 0)
                {
                    MyDbObject[Table.PortfolioItems.Order].Value = new Portfolio(Context, PortfolioId).Items.Count + 1;
                }
                return Save();
            }

            /// <summary>
            /// An Item element with ID, encoded Name, numeric Type and Order attributes, holding
            /// the loading options element and then the stored definition XML.
            /// </summary>
            public string ToXml()
            {
                return "<Item ID=\"" + Id + "\" Name=\"" + Converter.HTMLEncode(Name) + "\" Type=\"" + (int)Type + "\" Order=\"" + Order + "\">" +
                       LoadingOptions.ToXml() + GetXmlDefinition() + "</Item>";
            }

            public string ToJSON()
            {
                return ToJSON(new JSONPortfolioSettings());
            }

            /// <summary>
            /// Basic fields are always written. With Verbose the definition for the item's type is
            /// added, which parses the stored XML if that has not happened yet.
            /// </summary>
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

            /// <summary>
            /// Runs the item and returns its tables: a cross-tab gives the tables of its result
            /// pages, raw data a single table named after the item. Section pages and other types
            /// give null, as do a missing definition and a failed run, whose exception is recorded
            /// with SetException. A null exportSettings means default settings.
            /// </summary>
            public IExportDataTableCollection ToDataTableCollection(IPortfolioExportOptions options, ExportSettings exportSettings = null, IRawDataSettings rawDataSettings = null)
            {
                if (exportSettings == null) exportSettings = new ExportSettings();
                switch (Type)
                {
                    case ePortfolioItemType.CrossTab:
                        if (Definition == null) return null;
                        // Non-null option collections replace the questions and waves on the
                        // cached Definition itself, so they stay on this item object afterwards
                        // and a later Save would store them.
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
                        // Without rawDataSettings the factory's default raw data settings are
                        // used.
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

            /// <summary>
            /// Builds a new unsaved item in the target context with this item's name, type, loading
            /// options and section page text, rebuilds its definition from the stored XML in that
            /// context, and saves it under targetPortfolioId. Reading SectionPageContent here loads
            /// this item's stored page text if it was not read yet. On a failed save the message
            /// goes into report and null is returned.
            /// </summary>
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
                // One definition context is shared by the rebuild and by copy.Save, so
                // serialization uses the same context the definition was built with.
                IXTabDefinitionContext definitionContext = XTabFactory.GetDefinitionContext(adaptor.TargetContext);
                XmlNode node = LoadXml(GetXmlDefinition());
                // The definition comes from the stored XML, not from in-memory changes on this
                // item; for a cross-tab the factory can also write to report through the ref
                // parameter.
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

            /// <summary>
            /// The clone gets a cloned row and copies of whatever is already cached. Fields not yet
            /// parsed stay null and are parsed lazily from the cloned row's Definition column; the
            /// options parsed by the constructor are replaced by a copy of this item's.
            /// </summary>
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

        /// <summary>
        /// Settings of a portfolio: the Settings element holds the export options element as its
        /// first child, which is how ToXml writes it and how the constructor reads it.
        /// </summary>
        private sealed class PortfolioSettings : IPortfolioSettings
        {
            public PortfolioSettings(XmlNode node)
            {
                // With no node, or a node without children, the export options start from their
                // defaults.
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

        /// <summary>
        /// Loading mode per item key. The five known keys start as Dynamic; stored attributes
        /// override them and can add other keys, and the indexer answers Dynamic for any key it
        /// does not hold.
        /// </summary>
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
                    // Enum.TryParse accepts the enum name, as ToXml writes it, or a number. A
                    // value that doesn't parse is skipped and the default for that key stays.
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
                // The setter adds a missing key, just like Update.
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

            /// <summary>
            /// Writes one attribute per option, with the key as the attribute name and the enum
            /// name as the value; keys are written unescaped, so they have to be valid XML
            /// attribute names.
            /// </summary>
            public string ToXml()
            {
                StringBuilder sb = new StringBuilder("<" + XmlLoadingOptions);
                foreach (KeyValuePair<string, ePortfolioItemLoadingType> option in _options)
                {
                    sb.Append(" " + option.Key + "=\"" + option.Value + "\"");
                }
                return sb.Append("/>").ToString();
            }

            /// <summary>
            /// Copies into a fresh instance that already holds the five defaults; each key of this
            /// instance then overwrites or adds, so the clone ends with the same entries.
            /// </summary>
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

        #region Links

        /// <summary>
        /// EntityType codes of the portfolio-link entity rows.
        /// </summary>
        private enum ePortfolioLinkEntityType
        {
            /// <summary>
            /// These numbers are stored in the EntityType column of the three link entity tables;
            /// changing one makes existing rows belong to a different entity.
            /// </summary>
            SubPopulation = 1,
            Level = 2,
            Waves = 3,
            ProfileRows = 4,
            ProfileColumns = 5,
            ProfileEdges = 6
        }

        /// <summary>
        /// A public link to a portfolio: its row, six entity rule sets (one per
        /// ePortfolioLinkEntityType) and a resource list. With a positive id the constructor loads
        /// them at once, using up to three queries per entity plus one for the resources.
        /// </summary>
        private sealed class PortfolioLink : DbObjectBase, IPortfolioLink
        {
            public PortfolioLink(IContext context, DbObjectComposite dbObject) : base(context, Table.PortfolioLinks)
            {
                Init(dbObject);
                // Id is read once after Init, so every entity and the resource list use the stored
                // link id; for a new link it is not positive and nothing is loaded.
                int id = Id;
                SubPopulationEntity = new PortfolioLinkEntity(ePortfolioLinkEntityType.SubPopulation, id);
                LevelEntity = new PortfolioLinkEntity(ePortfolioLinkEntityType.Level, id);
                WavesEntity = new PortfolioLinkEntity(ePortfolioLinkEntityType.Waves, id);
                ProfileRowsEntity = new PortfolioLinkEntity(ePortfolioLinkEntityType.ProfileRows, id);
                ProfileColumnsEntity = new PortfolioLinkEntity(ePortfolioLinkEntityType.ProfileColumns, id);
                ProfileEdgesEntity = new PortfolioLinkEntity(ePortfolioLinkEntityType.ProfileEdges, id);
                Resources = new PortfolioLinkResourceCollection(id);
            }

            public string LinkId
            {
                get { return MyDbObject[Table.PortfolioLinks.LinkId].ValueAsString; }
                set { MyDbObject[Table.PortfolioLinks.LinkId].Value = value; }
            }

            public string Description
            {
                get { return MyDbObject[Table.PortfolioLinks.Description].ValueAsString; }
                set { MyDbObject[Table.PortfolioLinks.Description].Value = value; }
            }

            public int PortfolioId
            {
                get { return MyDbObject[Table.PortfolioLinks.PortfolioId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioLinks.PortfolioId].Value = value; }
            }

            public int DefaultPortfolioItemId
            {
                get { return MyDbObject[Table.PortfolioLinks.DefaultPortfolioItemId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioLinks.DefaultPortfolioItemId].Value = value; }
            }

            public int SurveyId
            {
                get { return MyDbObject[Table.PortfolioLinks.SurveyId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioLinks.SurveyId].Value = value; }
            }

            public int LayoutId
            {
                get { return MyDbObject[Table.PortfolioLinks.LayoutId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioLinks.LayoutId].Value = value; }
            }

            public int ThemeId
            {
                get { return MyDbObject[Table.PortfolioLinks.ThemeId].ValueAsInt; }
                set { MyDbObject[Table.PortfolioLinks.ThemeId].Value = value; }
            }

            public double ExpireAt
            {
                get { return MyDbObject[Table.PortfolioLinks.ExpireAt].ValueAsDouble; }
                set { MyDbObject[Table.PortfolioLinks.ExpireAt].Value = value; }
            }

            public IPortfolioLinkEntitySingleDefault SubPopulationEntity { get; set; }
            public IPortfolioLinkEntityStandard LevelEntity { get; set; }
            public IPortfolioLinkEntityMultipleDefaults WavesEntity { get; set; }
            public IPortfolioLinkEntityStandard ProfileRowsEntity { get; set; }
            public IPortfolioLinkEntityStandard ProfileColumnsEntity { get; set; }
            public IPortfolioLinkEntityStandard ProfileEdgesEntity { get; set; }
            public IPortfolioLinkResourceCollection Resources { get; set; }

            /// <summary>
            /// Fixed order used by Save. A new array is built on each read, so a property that was
            /// reassigned is picked up at once.
            /// </summary>
            private IEnumerable<IPortfolioLinkEntityBase> Entities
            {
                get { return new IPortfolioLinkEntityBase[] { SubPopulationEntity, LevelEntity, WavesEntity, ProfileRowsEntity, ProfileColumnsEntity, ProfileEdgesEntity }; }
            }

            /// <summary>
            /// Validates every entity before writing anything, so a rule that fails CanSave keeps
            /// the link row from being saved. It then saves the link row, each entity's rows under
            /// Id as it stands after base.Save, and finally the resources.
            /// </summary>
            public override bool Save()
            {
                if (Entities.Any(entity => !entity.CanSave())) return false;
                if (!base.Save()) return false;
                foreach (IPortfolioLinkEntityBase entity in Entities)
                {
                    if (!entity.Save(Id))
                    {
                        SetException(entity.LastException);
                        return false;
                    }
                }
                // Save(int) is called on the private collection type, so Resources must hold a
                // PortfolioLinkResourceCollection; any other implementation makes this cast throw
                // InvalidCastException.
                return ((PortfolioLinkResourceCollection)Resources).Save(Id);
            }

            /// <summary>
            /// The link's flat fields plus the JSON of each entity and of the resources, appended
            /// as text that is already built.
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("linkId", LinkId);
                builder.Append("description", Description);
                builder.Append("portfolioId", PortfolioId);
                builder.Append("defaultPortfolioItemId", DefaultPortfolioItemId);
                builder.Append("layoutId", LayoutId);
                builder.Append("themeId", ThemeId);
                builder.Append("expireAt", ExpireAt);
                builder.Append("subPopulations", SubPopulationEntity.ToJSON(), false);
                builder.Append("levels", LevelEntity.ToJSON(), false);
                builder.Append("waves", WavesEntity.ToJSON(), false);
                builder.Append("rows", ProfileRowsEntity.ToJSON(), false);
                builder.Append("columns", ProfileColumnsEntity.ToJSON(), false);
                builder.Append("edges", ProfileEdgesEntity.ToJSON(), false);
                builder.Append("resources", Resources.ToJSON(), false);
                builder.CloseObject();
                return builder.ToString();
            }

            /// <summary>
            /// The constructor first loads entities and resources for the cloned row's id; the
            /// initializer then replaces them with copies of this link's in-memory state, so
            /// unsaved changes are carried into the clone.
            /// </summary>
            public IPortfolioLink Clone()
            {
                return new PortfolioLink(Context, MyDbObject.Clone())
                {
                    SubPopulationEntity = SubPopulationEntity.Clone(),
                    LevelEntity = LevelEntity.Clone(),
                    WavesEntity = WavesEntity.Clone(),
                    ProfileRowsEntity = ProfileRowsEntity.Clone(),
                    ProfileColumnsEntity = ProfileColumnsEntity.Clone(),
                    ProfileEdgesEntity = ProfileEdgesEntity.Clone(),
                    Resources = Resources.Clone()
                };
            }
        }

        /// <summary>
        /// What a link lets the viewer pick for one kind of entity: its visibility and selection mode
        /// (AV_PortfolioLinks_VisibleEntities), the allowed ids (..._AllowedEntities) and the
        /// default ids (..._DefaultEntities).
        /// </summary>
        private sealed class PortfolioLinkEntity : IPortfolioLinkEntityStandard, IPortfolioLinkEntitySingleDefault, IPortfolioLinkEntityMultipleDefaults
        {
            /// <summary>
            /// Which of the six entity kinds this is; together with the link id it selects this
            /// entity's rows in all three tables.
            /// </summary>
            private readonly ePortfolioLinkEntityType _type;

            /// <summary>
            /// Defaults are AllOrQuestions visibility, single selection and no allowed or default
            /// ids; a positive link id then loads the stored values over them.
            /// </summary>
            public PortfolioLinkEntity(ePortfolioLinkEntityType type, int portfolioLinkId)
            {
                _type = type;
                Visibility = ePortfolioLinkEntityVisibility.AllOrQuestions;
                SelectionMode = ePortfolioLinkEntitySelectionMode.Single;
                AllowedIds = new List<int>();
                DefaultIds = new List<int>();
                if (portfolioLinkId > 0) Load(portfolioLinkId);
            }

            private Hashtable Parameters(int portfolioLinkId)
            {
                return new Hashtable { { "@linkId", portfolioLinkId }, { "@type", (int)_type } };
            }

            /// <summary>
            /// Reads the visibility row, then the allowed and default ids. A missing visibility row
            /// keeps the defaults, and a failed first query stores its exception and leaves both id
            /// lists empty.
            /// </summary>
            private void Load(int portfolioLinkId)
            {
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(
                    "SELECT * FROM " + Table.PortfolioLinksVisibleEntities.TableName + " WHERE " + Table.PortfolioLinksVisibleEntities.PortfolioLinkId + "=@linkId AND " + Table.PortfolioLinksVisibleEntities.EntityType + "=@type",
                    Parameters(portfolioLinkId));
                if (reader == null)
                {
                    LastException = query.LastException;
                    return;
                }
                if (reader.Read())
                {
                    Visibility = (ePortfolioLinkEntityVisibility)Convert.ToInt32(reader[Table.PortfolioLinksVisibleEntities.Visibility]);
                    SelectionMode = (ePortfolioLinkEntitySelectionMode)Convert.ToInt32(reader[Table.PortfolioLinksVisibleEntities.SelectionMode]);
                }
                reader.Close();
                // The same Query object runs both id queries after the first reader is closed.
                AllowedIds = LoadIds(query, Table.PortfolioLinksAllowedEntities.TableName, portfolioLinkId);
                DefaultIds = LoadIds(query, Table.PortfolioLinksDefaultEntities.TableName, portfolioLinkId);
            }

            /// <summary>
            /// The column names are written literally here instead of being taken from the table
            /// schema; a failed query gives an empty list.
            /// </summary>
            private List<int> LoadIds(Query query, string tableName, int portfolioLinkId)
            {
                List<int> ids = new List<int>();
                IDataReader reader = query.GetReader("SELECT EntityId FROM " + tableName + " WHERE PortfolioLinkId=@linkId AND EntityType=@type", Parameters(portfolioLinkId));
                if (reader == null) return ids;
                while (reader.Read())
                {
                    ids.Add(Convert.ToInt32(reader["EntityId"]));
                }
                reader.Close();
                return ids;
            }

            public ePortfolioLinkEntityVisibility Visibility { get; set; }
            public ePortfolioLinkEntitySelectionMode SelectionMode { get; set; }
            public List<int> AllowedIds { get; set; }
            public List<int> DefaultIds { get; set; }
            public Exception LastException { get; private set; }

            /// <summary>
            /// The first default id, or 0 when there is none; the setter replaces all defaults with
            /// this one value.
            /// </summary>
            public int DefaultId
            {
                get { return DefaultIds.Count > 0 ? DefaultIds[0] : 0; }
                set { DefaultIds = new List<int> { value }; }
            }

            /// <summary>
            /// None allows nothing, SpecifiedOrProfiles allows the listed allowed or default ids,
            /// and every other visibility allows any id. Example: allowed {3,5}, defaults {7}: 5
            /// and 7 pass, 4 does not.
            /// </summary>
            public bool IsAllowed(int id)
            {
                switch (Visibility)
                {
                    case ePortfolioLinkEntityVisibility.None:
                        return false;
                    case ePortfolioLinkEntityVisibility.SpecifiedOrProfiles:
                        return AllowedIds.Contains(id) || DefaultIds.Contains(id);
                    default:
                        return true;
                }
            }

            /// <summary>
            /// A single selection takes one default at most, and the defaults must be allowed.
            /// </summary>
            public bool CanSave()
            {
                if (SelectionMode == ePortfolioLinkEntitySelectionMode.Single && DefaultIds.Count > 1)
                {
                    LastException = new Exception("Only one default is allowed for a single selection");
                    return false;
                }
                // Because IsAllowed counts the defaults themselves as allowed, this check only
                // rejects defaults when Visibility is None.
                if (DefaultIds.Any(id => !IsAllowed(id)))
                {
                    LastException = new Exception("A default is not among the allowed entities");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Replaces this entity's rows for the link: it deletes the visibility, allowed and
            /// default rows for this link and type, then inserts one visibility row and one row per
            /// id. The &amp;&amp; chain stops at the first failed statement, and that query's
            /// exception is kept in LastException.
            /// </summary>
            public bool Save(int portfolioLinkId)
            {
                if (!CanSave()) return false;
                Query query = QueryFactory.GetQuery();
                Hashtable parameters = Parameters(portfolioLinkId);
                bool done = query.Execute("DELETE FROM " + Table.PortfolioLinksVisibleEntities.TableName + " WHERE PortfolioLinkId=@linkId AND EntityType=@type", parameters)
                    && query.Execute("DELETE FROM " + Table.PortfolioLinksAllowedEntities.TableName + " WHERE PortfolioLinkId=@linkId AND EntityType=@type", parameters)
                    && query.Execute("DELETE FROM " + Table.PortfolioLinksDefaultEntities.TableName + " WHERE PortfolioLinkId=@linkId AND EntityType=@type", parameters);

                // The visibility insert needs two more parameters, so it gets its own set built on
                // the link id and type.
                Hashtable visible = Parameters(portfolioLinkId);
                visible.Add("@visibility", (int)Visibility);
                visible.Add("@selectionMode", (int)SelectionMode);
                done = done && query.Execute("INSERT INTO " + Table.PortfolioLinksVisibleEntities.TableName + " (PortfolioLinkId, EntityType, Visibility, SelectionMode) VALUES (@linkId, @type, @visibility, @selectionMode)", visible);
                done = done && SaveIds(query, Table.PortfolioLinksAllowedEntities.TableName, portfolioLinkId, AllowedIds)
                            && SaveIds(query, Table.PortfolioLinksDefaultEntities.TableName, portfolioLinkId, DefaultIds);
                if (!done) LastException = query.LastException;
                return done;
            }

            /// <summary>
            /// One insert per id, in list order, each with a fresh parameter set; it stops and
            /// returns false at the first failed insert.
            /// </summary>
            private bool SaveIds(Query query, string tableName, int portfolioLinkId, IEnumerable<int> ids)
            {
                foreach (int id in ids)
                {
                    Hashtable parameters = Parameters(portfolioLinkId);
                    parameters.Add("@id", id);
                    if (!query.Execute("INSERT INTO " + tableName + " (PortfolioLinkId, EntityType, EntityId) VALUES (@linkId, @type, @id)", parameters)) return false;
                }
                return true;
            }

            /// <summary>
            /// Visibility and selection mode are written as numbers and the ids as comma-joined
            /// arrays, such as [3,5]; an empty list gives [].
            /// </summary>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("visibility", (int)Visibility);
                builder.Append("selectionMode", (int)SelectionMode);
                builder.Append("allowed", "[" + string.Join(",", AllowedIds) + "]", false);
                builder.Append("defaults", "[" + string.Join(",", DefaultIds) + "]", false);
                builder.CloseObject();
                return builder.ToString();
            }

            /// <summary>
            /// Link id 0 keeps the constructor from querying, and the lists are copied so the copy
            /// can change them on its own.
            /// </summary>
            private PortfolioLinkEntity Copy()
            {
                return new PortfolioLinkEntity(_type, 0)
                {
                    Visibility = Visibility,
                    SelectionMode = SelectionMode,
                    AllowedIds = new List<int>(AllowedIds),
                    DefaultIds = new List<int>(DefaultIds)
                };
            }

            /// <summary>
            /// All three interface clones return the same kind of copy, typed for the property that
            /// holds the entity.
            /// </summary>
            IPortfolioLinkEntityStandard ICloneable<IPortfolioLinkEntityStandard>.Clone() { return Copy(); }
            IPortfolioLinkEntitySingleDefault ICloneable<IPortfolioLinkEntitySingleDefault>.Clone() { return Copy(); }
            IPortfolioLinkEntityMultipleDefaults ICloneable<IPortfolioLinkEntityMultipleDefaults>.Clone() { return Copy(); }
        }

        /// <summary>
        /// One resource of a link, kept in memory until its collection's Save writes it.
        /// </summary>
        private sealed class PortfolioLinkResource : IPortfolioLinkResource
        {
            public string Key { get; set; }
            public int PortfolioLinkId { get; set; }
            public int ResourceId { get; set; }
            public string Title { get; set; }
            public string Action { get; set; }

            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("key", Key);
                builder.Append("resourceId", ResourceId);
                builder.Append("title", Title);
                builder.Append("action", Action);
                builder.CloseObject();
                return builder.ToString();
            }

            /// <summary>
            /// A shallow copy; every member is a string or an int, so the copy shares nothing
            /// mutable with the original.
            /// </summary>
            public IPortfolioLinkResource Clone()
            {
                return (IPortfolioLinkResource)MemberwiseClone();
            }
        }

        /// <summary>
        /// Resources of one link, loaded in the constructor for a positive id and written back as a
        /// whole by Save.
        /// </summary>
        private sealed class PortfolioLinkResourceCollection : BasicListBase<IPortfolioLinkResource>, IPortfolioLinkResourceCollection
        {
            public PortfolioLinkResourceCollection(int portfolioLinkId)
            {
                // Zero or negative ids, as for new links and clones, start empty without a query.
                if (portfolioLinkId <= 0) return;
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(
                    "SELECT * FROM " + Table.PortfolioLinksResources.TableName + " WHERE " + Table.PortfolioLinksResources.PortfolioLinkId + "=@linkId",
                    new Hashtable { { "@linkId", portfolioLinkId } });
                if (reader == null) return;
                while (reader.Read())
                {
                    Add(new PortfolioLinkResource
                    {
                        PortfolioLinkId = portfolioLinkId,
                        Key = reader[Table.PortfolioLinksResources.Key].ToString(),
                        ResourceId = Convert.ToInt32(reader[Table.PortfolioLinksResources.ResourceId]),
                        Title = reader[Table.PortfolioLinksResources.Title].ToString(),
                        Action = reader[Table.PortfolioLinksResources.Action].ToString()
                    });
                }
                reader.Close();
            }

            /// <summary>
            /// The first resource whose Key equals key by an ordinal, case-sensitive comparison, or
            /// null when none does.
            /// </summary>
            public IPortfolioLinkResource GetByKey(string key)
            {
                foreach (IPortfolioLinkResource resource in this)
                {
                    if (resource.Key == key) return resource;
                }
                return null;
            }

            /// <summary>
            /// Deletes every resource row of the link and inserts the current list, setting each
            /// resource's PortfolioLinkId to the link being saved; it stops at the first failed
            /// statement.
            /// </summary>
            public bool Save(int portfolioLinkId)
            {
                Query query = QueryFactory.GetQuery();
                if (!query.Execute("DELETE FROM " + Table.PortfolioLinksResources.TableName + " WHERE PortfolioLinkId=@linkId", new Hashtable { { "@linkId", portfolioLinkId } })) return false;
                foreach (IPortfolioLinkResource resource in this)
                {
                    resource.PortfolioLinkId = portfolioLinkId;
                    Hashtable parameters = new Hashtable
                    {
                        { "@linkId", portfolioLinkId }, { "@resourceId", resource.ResourceId },
                        { "@key", resource.Key }, { "@title", resource.Title }, { "@action", resource.Action }
                    };
                    // Key is bracketed because it is a reserved SQL keyword.
                    if (!query.Execute("INSERT INTO " + Table.PortfolioLinksResources.TableName + " (PortfolioLinkId, ResourceId, [Key], Title, Action) VALUES (@linkId, @resourceId, @key, @title, @action)", parameters)) return false;
                }
                return true;
            }

            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolioLinkResource resource in this)
                {
                    builder.Append(resource.ToJSON());
                }
                return builder.ToString();
            }

            /// <summary>
            /// Built with id 0 so nothing is loaded, and each resource is cloned, so the copy and
            /// the original don't share resource objects.
            /// </summary>
            public IPortfolioLinkResourceCollection Clone()
            {
                PortfolioLinkResourceCollection clone = new PortfolioLinkResourceCollection(0);
                foreach (IPortfolioLinkResource resource in this)
                {
                    clone.Add(resource.Clone());
                }
                return clone;
            }
        }

        /// <summary>
        /// The layout of a link page; it adds only the page path to the base row.
        /// </summary>
        private sealed class PortfolioLinkLayout : DbObjectBase, IPortfolioLinkLayout
        {
            public PortfolioLinkLayout(IContext context, DbObjectComposite dbObject) : base(context, Table.PortfolioLinksLayouts)
            {
                Init(dbObject);
            }

            public string PagePath
            {
                get { return MyDbObject[Table.PortfolioLinksLayouts.PagePath].ValueAsString; }
                set { MyDbObject[Table.PortfolioLinksLayouts.PagePath].Value = value; }
            }

            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("pagePath", PagePath);
                builder.CloseObject();
                return builder.ToString();
            }
        }

        #endregion

        #region Collections and themes

        /// <summary>
        /// Portfolio list; the plain ToJSON leaves out the items.
        /// </summary>
        private sealed class PortfolioCollection : BasicListBase<IPortfolio>, IPortfolioCollection
        {
            public string ToJSON()
            {
                return ToJSON(false);
            }

            public string ToJSON(bool verbose)
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolio portfolio in this)
                {
                    builder.Append(portfolio.ToJSON(verbose));
                }
                return builder.ToString();
            }
        }

        private sealed class PortfolioLinkCollection : BasicListBase<IPortfolioLink>, IPortfolioLinkCollection
        {
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolioLink link in this)
                {
                    builder.Append(link.ToJSON());
                }
                return builder.ToString();
            }
        }

        private sealed class PortfolioLinkLayoutCollection : BasicListBase<IPortfolioLinkLayout>, IPortfolioLinkLayoutCollection
        {
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolioLinkLayout layout in this)
                {
                    builder.Append(layout.ToJSON());
                }
                return builder.ToString();
            }
        }

        private sealed class PortfolioLinkThemeCollection : BasicListBase<IPortfolioLinkTheme>, IPortfolioLinkThemeCollection
        {
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                foreach (IPortfolioLinkTheme theme in this)
                {
                    builder.Append(theme.ToJSON());
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// A link theme: its definition is kept as stored text (AV_PortfolioLinks_Themes).
        /// </summary>
        private sealed class PortfolioLinkTheme : DbObjectBase, IPortfolioLinkTheme
        {
            public PortfolioLinkTheme(IContext context, DbObjectComposite dbObject) : base(context, Table.PortfolioLinksThemes)
            {
                Init(dbObject);
            }

            public string Definition
            {
                get { return MyDbObject[Table.PortfolioLinksThemes.Definition].ValueAsString; }
                set { MyDbObject[Table.PortfolioLinksThemes.Definition].Value = value; }
            }

            public int Version
            {
                get { return MyDbObject[Table.PortfolioLinksThemes.Version].ValueAsInt; }
                set { MyDbObject[Table.PortfolioLinksThemes.Version].Value = value; }
            }

            /// <summary>
            /// Writes the definition text as UTF-8 without a byte order mark; a null definition
            /// writes nothing. The stream is neither flushed nor closed here.
            /// </summary>
            public void Export(System.IO.Stream outputStream)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(Definition ?? string.Empty);
                outputStream.Write(bytes, 0, bytes.Length);
            }

            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                builder.OpenObject();
                builder.Append("id", Id);
                builder.Append("name", Name);
                builder.Append("version", Version);
                builder.Append("md5", GetMd5());
                builder.Append("permission", GetPermission());
                // The definition is appended only when there is one.
                if (!string.IsNullOrEmpty(Definition)) builder.Append("definition", Definition, false);
                builder.CloseObject();
                return builder.ToString();
            }

            /// <summary>
            /// Same flow as Portfolio.Save: only a newly created theme gets the context's default
            /// sharing.
            /// </summary>
            public override bool Save()
            {
                bool isNew = Id == 0;
                if (!base.Save()) return false;
                if (isNew && Context != null && Context.User != null)
                {
                    SaveSharing(UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase());
                }
                return true;
            }

            /// <summary>
            /// Themes pass true to the base sharing methods, while portfolios pass false.
            /// </summary>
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
        }

        #endregion

        /// <summary>
        /// Per-export overrides for cross-tab items: a null collection keeps what the item's
        /// definition already has.
        /// </summary>
        private sealed class PortfolioExportOptions : IPortfolioExportOptions
        {
            public IQuestionCollection Rows { get; set; }
            public IQuestionCollection Columns { get; set; }
            public IQuestionCollection Edges { get; set; }
            /// <summary>
            /// Starts as an empty list rather than null.
            /// </summary>
            public IList<int> SubPopulationIds { get; set; } = new List<int>();
            public IWaveCollection Waves { get; set; }
        }

        #endregion
    

        #region Token

        /// <summary>
        /// Shared by GetToken and GetTokenOptions; a token only decrypts with the same key that
        /// encrypted it.
        /// </summary>
        private const string TokenEncryptionKey = "<encryption-key>";

        /// <summary>
        /// A portfolio token: the options (portfolio id, sub-population, ...) as JSON, encrypted so
        /// that they can travel in a link; GetTokenOptions reverses it.
        /// </summary>
        public static string GetToken(Hashtable options)
        {
            // A new engine on each call; the options are JSON-encoded first, so any value that
            // JSON.JsonEncode handles can travel in the token.
            var engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            return engine.Encrypt(JSON.JsonEncode(options), TokenEncryptionKey);
        }

        /// <summary>
        /// The options of a token, or null when it doesn't decrypt to a JSON object.
        /// </summary>
        public static Hashtable GetTokenOptions(string token)
        {
            // The decrypted text is JSON-decoded. Empty output gives null, and so does any decoded
            // value that is not a Hashtable, through the as cast.
            var engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
            string value = engine.Decrypt(token, TokenEncryptionKey);
            return value == string.Empty ? null : JSON.JsonDecode(value) as Hashtable;
        }

        #endregion
    }
}
