/*
 * Holds one shared descriptor per database table, each mapping property names to physical table
 * and column names and caching the table's schema as a Hashtable. Startup code calls
 * InitMainTables (and InitReportTables for the report store) before anything reads the static
 * fields; callers then read column names such as Table.Users.Login when building queries, and
 * GetSchemaByTableName maps a table name back to its descriptor. The nested private base classes
 * are layered: TableSchemaBase owns the name and the schema cache, TableSchemaUpdatable adds audit
 * columns, the entity classes add id, name and internal entity name, and the BelongsToSurvey
 * variants add a SurveyId column.
 */
using System.Collections;


namespace VelsaTix.DataAccessLayer.Schemas
{
	/// <summary>
	/// Static registry: every field is null until the matching Init method has run, so reading one
	/// first gives null and dereferencing it throws NullReferenceException.
	/// </summary>
	public static class Table
	{
		/// <summary>
		/// InitMainTables assigns every field from here through XTabSettings; ReportActivity is
		/// assigned only by InitReportTables.
		/// </summary>
		public static ICacheTable Cache;
		public static ICalculatedQuestionsTable CalculatedQuestions;
		public static ICCAServersTable CCAServers;
		public static IChartTemplatesTable ChartTemplates;
		public static ICompaniesTable Companies;
		public static IDatabaseVersionTable DatabaseVersion;
		public static IGroupsTable Groups;
		public static IGroupSurveyPackagesTable GroupSurveyPackages;
		public static IImportationMapTable ImportationMap;
		public static ILanguagesTable Languages;
		public static IMailTemplatesTable MailTemplates;
		public static IMailTemplateTranslationsTable MailTemplateTranslations;
		public static IPortfolioItemsTable PortfolioItems;
		public static IPortfolioLinksTable PortfolioLinks;
		public static IPortfolioLinksAllowedEntities PortfolioLinksAllowedEntities;
		public static IPortfolioLinksDefaultEntitiesTable PortfolioLinksDefaultEntities;
		public static IPortfolioLinksLayoutsTable PortfolioLinksLayouts;
		public static IPortfolioLinksResourcesTable PortfolioLinksResources;
		public static IPortfolioLinksThemesTable PortfolioLinksThemes;
		public static IPortfolioLinksVisibleEntitiesTable PortfolioLinksVisibleEntities;
		public static IPortfoliosTable Portfolios;
		public static IProfileQuestionsTable ProfileQuestions;
		public static IResourcesTable Resources;
		public static IRightsTable Rights;
		public static IServersTable Servers;
		public static ISubPopulationsTable SubPopulations;
		/// <summary>
		/// These five fields are typed by the TalraRel interfaces, and the Survey classes declared
		/// below implement them.
		/// </summary>
		public static TalraRelDataSourceTable SurveyDataSource;
		public static TalraRelPackageRemovedItemsTable SurveyPackageRemovedItems;
		public static TalraRelPackagesTable SurveyPackages;
		public static TalraRelRemovedLanguagesTable SurveyRemovedLanguages;
		public static TalraRelsTable Surveys;
		public static ITabStylesTable TabStyles;
		public static ITasksTable Tasks;
		public static ITranslationsTable Translations;
		public static IUsersTable Users;
		public static IUsersAdminTable UsersAdmin;
		public static IUsersContactsTable UsersContacts;
		public static IUsersDefaultSharingTable UsersDefaultSharing;
		public static IUsersSharingTable UsersSharing;
		public static IWeightingsTable Weightings;
		public static IXTabSettingsTable XTabSettings;
		/// <summary>
		/// Points at the report store rather than the main one; see ReportTableSchemaBase.
		/// </summary>
		public static IReportActivityTable ReportActivity;

		/// <summary>
		/// Guards that make each Init method run its body at most once per process; they are never
		/// reset, so the first calls create the instances for good.
		/// </summary>
		private static bool _wasMainInit;
		private static bool _wasReportInit;

		/// <summary>
		/// Matches tableName against the TableName of twelve entity descriptors, Companies through
		/// TabStyles, in the order written, and returns the first hit. String == is an ordinal,
		/// case-sensitive comparison, so "av_users" does not match "AV_Users". Any other table, for
		/// example "AV_Cache", returns null, and callers must handle that. InitMainTables must have
		/// run first, otherwise Companies is null and reading Companies.TableName throws.
		/// </summary>
		public static ITableSchemaEntity GetSchemaByTableName(string tableName)
		{
			if (tableName == Companies.TableName)
				return Companies;
			if (tableName == Groups.TableName)
				return Groups;
			if (tableName == Users.TableName)
				return Users;
			if (tableName == Surveys.TableName)
				return Surveys;
			if (tableName == Rights.TableName)
				return Rights;
			if (tableName == Languages.TableName)
				return Languages;
			if (tableName == ChartTemplates.TableName)
				return ChartTemplates;
			if (tableName == Weightings.TableName)
				return Weightings;
			if (tableName == SubPopulations.TableName)
				return SubPopulations;
			if (tableName == CalculatedQuestions.TableName)
				return CalculatedQuestions;
			if(tableName == Portfolios.TableName)
				return Portfolios;
			if(tableName == TabStyles.TableName)
				return TabStyles;

			return null;
		}

		/// <summary>
		/// Creates every main-database descriptor. The constructors only store names; no schema is
		/// read here, because TableSchemaBase fetches it lazily on first use of InternalSchema.
		/// </summary>
		public static void InitMainTables()
		{
			if (_wasMainInit)
				return;

			// The flag is set before the assignments, so a second call returns at once and leaves
			// the existing instances in place.
			_wasMainInit = true;

			Cache = new CacheTable();
			CalculatedQuestions = new CalculatedQuestionsTable();
			CCAServers = new CCAServersTable();
			ChartTemplates = new ChartTemplatesTable();
			Companies = new CompaniesTable();
			DatabaseVersion = new DatabaseVersionTable();
			Groups = new GroupsTable();
			GroupSurveyPackages = new GroupSurveyPackagesTable();
			ImportationMap = new ImportationMapTable();
			// The class name is spelled as declared below; the field keeps the Languages spelling.
			Languages = new LangaugesTable();
			MailTemplates = new MailTemplatesTable();
			MailTemplateTranslations = new MailTemplateTranslationsTable();
			PortfolioItems = new PortfolioItemsTable();
			PortfolioLinks = new PortfolioLinksTable();
			PortfolioLinksAllowedEntities = new PortfolioLinksAllowedEntitiesTable();
			PortfolioLinksDefaultEntities = new PortfolioLinksDefaultEntitiesTable();
			PortfolioLinksLayouts = new PortfolioLinksLayoutsTable();
			PortfolioLinksResources = new PortfolioLinksResourcesTable();
			PortfolioLinksThemes = new PortfolioLinksThemesTable();
			PortfolioLinksVisibleEntities = new PortfolioLinksVisibleEntitiesTable();
			Portfolios = new PortfoliosTable();
			ProfileQuestions = new ProfileQuestionsTable();
			Resources = new ResourcesTable();
			Rights = new RightsTable();
			Servers = new ServersTable();
			SubPopulations = new SubPopulationsTable();
			// Each of these instances is stored in a field typed by its TalraRel interface.
			SurveyDataSource = new SurveyDataSourceTable();
			SurveyPackageRemovedItems = new SurveyPackageRemovedItemsTable();
			SurveyPackages = new SurveyPackagesTable();
			SurveyRemovedLanguages = new SurveyRemovedLanguagesTable();
			Surveys = new SurveysTable();
			TabStyles = new TabStylesTable();
			Tasks = new TasksTable();
			Translations = new TranslationsTable();
			Users = new UsersTable();
			UsersAdmin = new UsersAdminTable();
			UsersContacts = new UsersContactsTable();
			UsersDefaultSharing = new UsersDefaultSharingTable();
			UsersSharing = new UsersSharingTable();
			Weightings = new WeightingsTable();
			XTabSettings = new XTabSettingsTable();
		}

		/// <summary>
		/// Kept separate from InitMainTables so that the report store is touched only when
		/// reporting is in use; it is guarded by its own flag.
		/// </summary>
		public static void InitReportTables()
		{
			if (_wasReportInit)
				return;

			_wasReportInit = true;

			// Unlike the main tables, this constructor reads its schema immediately through the
			// report query, so a failure in that query surfaces here.
			ReportActivity = new ReportActivityTable();
		}

		public const string ApplyTo = "ApplyTo";

		/// <summary>
		/// Common root: it holds the physical table name and a per-instance schema cache that the
		/// first read of InternalSchema fills.
		/// </summary>
		private abstract class TableSchemaBase : ITableSchemaBase
		{
			/// <summary>
			/// Null means the schema has not been fetched yet; derived classes can fill it
			/// directly, as ReportTableSchemaBase does.
			/// </summary>
			protected Hashtable Schema;
			/// <summary>
			/// One lock per descriptor instance, so loading one table's schema does not block a
			/// load on another table.
			/// </summary>
			private readonly object thisLock = new object();
			/// <summary>
			/// Used only by ReportTableSchemaBase, which assigns TableName itself because it must
			/// do so before it reads the schema.
			/// </summary>
			protected TableSchemaBase()
			{
			}

			protected TableSchemaBase(string tableName)
			{
				TableName = tableName;
			}

			public string TableName { get; protected set; }


			/// <summary>
			/// Returns the cached schema, loading it on first access from the main query source for
			/// TableName.
			/// </summary>
			public virtual Hashtable InternalSchema
			{
				get
				{
					// The first null check avoids taking the lock once the schema is cached; the
					// second one, inside the lock, stops a thread that was waiting from running
					// the query again after another thread has already filled it.
					if (Schema == null)
					{
						lock (thisLock)
						{
							if (Schema != null) return Schema;

							Query query = QueryFactory.GetQuery();

							// A new Query is obtained for each load, and its GetSchemaTable result
							// becomes the cache. If that result is null, the next read tries
							// again.
							Schema = query.GetSchemaTable(TableName);
						}
					}

					return Schema;
				}
				// Lets derived classes replace or preload the cache without going through the lazy
				// load.
				protected set { Schema = value; }
			}
		}

		/// <summary>
		/// Variant for tables in the report store: the schema comes from
		/// QueryFactory.GetReportQuery instead of GetQuery and is loaded eagerly in the
		/// constructor.
		/// </summary>
		private abstract class ReportTableSchemaBase : TableSchemaBase
		{
			/// <summary>
			/// The base lock is private and cannot be seen here, so this class keeps its own for
			/// the reloading getter.
			/// </summary>
			private readonly object thisLock = new object();
			/// <summary>
			/// This chains to the parameterless base constructor; TableName is set here, before the
			/// query, because GetSchemaTable needs it.
			/// </summary>
			protected ReportTableSchemaBase(string tableName)
			{
				TableName = tableName;
				var query = QueryFactory.GetReportQuery();

				// Fills the cache at once through the setter, so the lazy branch of the getter
				// below runs only if this returned null.
				InternalSchema = query.GetSchemaTable(TableName);
			}

			/// <summary>
			/// The override is needed because the inherited getter would reload from the main query
			/// source. This one reloads from the report source with the same double-checked
			/// pattern.
			/// </summary>
			public override Hashtable InternalSchema
			{
				get
				{
					if (Schema == null)
					{
						lock (thisLock)
						{
							if (Schema != null) return Schema;

							Query query = QueryFactory.GetReportQuery();

							Schema = query.GetSchemaTable(TableName);
						}
					}

					return Schema;
				}
				protected set { Schema = value; }
			}
		}

		/// <summary>
		/// Adds only an internal entity name, with no id, name or audit columns;
		/// GroupSurveyPackagesTable is the one class that uses it.
		/// </summary>
		private abstract class TableSchemaBaseInternalEntityName : TableSchemaBase, ITableSchemaBaseInternalEntityName
		{
			protected TableSchemaBaseInternalEntityName(string tableName, string internalEntityName) : base(tableName)
			{
				InternalEntityName = internalEntityName;
			}

			public string InternalEntityName { get; private set; }
		}

		/// <summary>
		/// Supplies default audit column names for creation, update and soft deletion. Subclasses
		/// may reassign them through the protected setters after this constructor has run.
		/// </summary>
		private abstract class TableSchemaUpdatable : TableSchemaBase, ITableSchemaUpdatable
		{
			protected TableSchemaUpdatable(string tableName) : base(tableName)
			{
				// These are the defaults; UsersTable, for example, replaces CreatedBy with
				// "CreatedBy" in its own constructor.
				CreatedBy = "UserId";
				CreatedAt = "CreationDate";
				UpdatedBy = "UpdatedBy";
				UpdatedAt = "UpdateDate";
				IsDeleted = "isDeleted";
				DeletedBy = "DeletedBy";
				DeletedAt = "DeletionDate";
			}

			public string CreatedBy { get; protected set; }
			public string CreatedAt { get; protected set; }
			public string UpdatedBy { get; protected set; }
			public string UpdatedAt { get; protected set; }
			public string IsDeleted { get; protected set; }
			public string DeletedBy { get; protected set; }
			public string DeletedAt { get; protected set; }
		}



		/// <summary>
		/// Id and Name only, without audit columns or an internal entity name; the survey-owned
		/// variant below serves SurveyDataSourceTable.
		/// </summary>
		private abstract class TableSchemaEntityBase : TableSchemaBase, ITableSchemaEntityBase
		{
			protected TableSchemaEntityBase(string tableName, string id, string name) : base(tableName)
			{
				Id = id;
				Name = name;
			}

			public string Id { get; protected set; }
			public string Name { get;protected set; }
		}

		/// <summary>
		/// Full entity: audit columns from TableSchemaUpdatable plus Id, Name and
		/// InternalEntityName. Every descriptor that GetSchemaByTableName returns derives from it.
		/// </summary>
		private abstract class TableSchemaEntity : TableSchemaUpdatable, ITableSchemaEntity
		{
			protected TableSchemaEntity(string tableName, string internalEntityName, string id, string name) : base(tableName)
			{
				Id = id;
				Name = name;

				InternalEntityName = internalEntityName;
			}

			/// <summary>
			/// These are separate from TableSchemaEntityBase's Id and Name, since the two classes
			/// are siblings and do not inherit from each other, and their setters here are private,
			/// so subclasses cannot change them after construction.
			/// </summary>
			public string Id { get; private set; }
			public string Name { get; private set; }
			public string InternalEntityName { get; private set; }
		}

		/// <summary>
		/// Adds the owning-survey column to the lightweight Id/Name base; the name is fixed to
		/// "SurveyId" but subclasses may reassign it.
		/// </summary>
		private abstract class TableSchemaEntityBaseBelongsToSurvey : TableSchemaEntityBase,ITableSchemaEntityBaseBelongsToSurvey
		{
			protected TableSchemaEntityBaseBelongsToSurvey(string tableName, string id, string name) : base(tableName, id, name)
			{
				SurveyId = "SurveyId";
			}

			public string SurveyId { get; protected set; }
		}



		/// <summary>
		/// Full entity owned by a survey: audit columns, id, name, internal entity name and a
		/// SurveyId column.
		/// </summary>
		private abstract class TableSchemaEntityBelongsToSurvey : TableSchemaEntity, ITableSchemaEntityBelongsToSurvey
		{
			protected TableSchemaEntityBelongsToSurvey(string tableName, string internalEntityName, string id, string name) : base(tableName, internalEntityName, id, name)
			{
				SurveyId = "SurveyId";
			}

			public string SurveyId { get; protected set; }
		}

		/// <summary>
		/// Derives from TableSchemaBase directly, so it has only the two audit columns written out
		/// here as constant getters and no soft-delete columns.
		/// </summary>
		private class CacheTable : TableSchemaBase, ICacheTable
		{
			public CacheTable() : base("AV_Cache")
			{}

			public string CreatedBy { get { return "UserId"; } }
			public string UpdatedAt { get { return "UpdateDate"; } }

			public string SurveyId { get { return "SurveyId"; } }
			public string Key { get { return "key"; } }
			public string Value { get { return "value"; } }
			public string Expiration { get { return "expiration"; } }
		}

		/// <summary>
		/// Maps to "AV_Survey_Variables"; the entity id column is "VariableId" and the name column
		/// is "Shortcut".
		/// </summary>
		private class CalculatedQuestionsTable : TableSchemaEntityBelongsToSurvey, ICalculatedQuestionsTable
		{
			public CalculatedQuestionsTable() : base("AV_Survey_Variables", "calculatedquestion", "VariableId", "Shortcut")
			{
			}

			public string LongCaption { get { return "LongCaption"; } }
			public string Type { get { return "Type"; } }
			/// <summary>
			/// The property name differs from the column: Script reads and writes "NumericScript".
			/// </summary>
			public string Script { get { return "NumericScript"; } }
			public string Responses { get { return "Responses"; } }
			public string LevelId { get { return "LevelID"; } }
		}

		/// <summary>
		/// Server entity with audit columns; the name column is "ServerName".
		/// </summary>
		private class CCAServersTable : TableSchemaEntity, ICCAServersTable
		{
			public CCAServersTable() : base("AV_CCAServers", "ccaserver", "CCAServerId", "ServerName")
			{
			}

			public string Description { get { return "Description"; } }
			public string SurveysConnectionString { get { return "SurveysConnectionString"; } }
		}

		/// <summary>
		/// Format maps to the "ImageFormat" column.
		/// </summary>
		private class ChartTemplatesTable : TableSchemaEntity, IChartTemplatesTable
		{
			public ChartTemplatesTable() : base("AV_ChartTemplates", "charttemplate", "ChartTemplateId", "Name")
			{
			}

			public string Definition { get { return "Definition"; } }
			public string Source { get { return "Source"; } }
			public string SourceEngine { get { return "SourceEngine"; } }
			public string Format { get { return "ImageFormat"; } }
		}

		/// <summary>
		/// Company entity; its name column is "CompanyName".
		/// </summary>
		private class CompaniesTable : TableSchemaEntity, ICompaniesTable
		{
			public CompaniesTable() : base("AV_Companies", "company", "CompanyId", "CompanyName")
			{
			}

			public string Description { get { return "Description"; } }
			public string LanguageId { get { return "LanguageId"; } }
			public string Guid { get { return "Guid"; } }
		}

		/// <summary>
		/// Plain table without entity or audit columns; DateUpdate maps to "DateOfUpdate".
		/// </summary>
		private class DatabaseVersionTable : TableSchemaBase, IDatabaseVersionTable
		{
			public DatabaseVersionTable() : base("AV_DatabaseVersion")
			{}

			public string Version { get { return "Version"; } }
			public string DateLastModified { get { return "DateLastModified"; } }
			public string DateUpdate { get { return "DateOfUpdate"; } }
			public string CompanyName { get { return "CompanyName"; } }
			public string License { get { return "License"; } }
			public string GUID { get { return "GUID"; } }
			public string ChartLibraryRevision { get { return "ChartLibraryRevision"; } }
		}

		/// <summary>
		/// Several properties rename their columns, for example DefaultPlugin to "DefaultPlugInId"
		/// and LicenceExpiration to "dateOfExpiration", so callers should always go through the
		/// properties.
		/// </summary>
		private class GroupsTable : TableSchemaEntity, IGroupsTable
		{
			public GroupsTable() : base("AV_Groups", "group", "GroupId", "GroupName")
			{
			}

			public string CompanyId { get { return "CompanyId"; } }
			public string Description { get { return "Description"; } }
			public string DefaultTabStyle { get { return "TabStyleId"; } }
			public string DefaultSurvey { get { return "DefaultSurveyId"; } }
			public string DefaultPlugin { get { return "DefaultPlugInId"; } }
			public string LicenceEmail { get { return "AlertLicenceEmail"; } }
			public string LicenceExpiration { get { return "dateOfExpiration"; } }
			public string LicenceSendto { get { return "SendAlertTo"; } }
			public string HideAnalysis { get { return "HideAnalysisMode"; } }
			public string Guid { get { return "GUID"; } }
			public string DisableConcurrentUsers { get { return "DisableConcurrentUsers"; } }
		}

		/// <summary>
		/// Per-group survey settings row, keyed by columns such as GroupId, UserId and SurveyId
		/// rather than one entity id; its internal entity name is "surveysettings".
		/// </summary>
		private class GroupSurveyPackagesTable : TableSchemaBaseInternalEntityName, IGroupSurveyPackagesTable
		{
			public GroupSurveyPackagesTable() : base("AV_GroupSurveyPackages", "surveysettings")
			{}

			public string GroupId { get { return "GroupId"; } }
			public string UserId { get { return "UserId"; } }
			public string SurveyId { get { return "SurveyId"; } }
			public string PackageId { get { return "PackageId"; } }
			public string LanguageId { get { return "LanguageId"; } }
			/// <summary>
			/// The two subpopulation properties map to different columns:
			/// AllInterviewSubpopulationId reads "SubPopulationId" and SelectedSubpopulationId
			/// reads "DefaultSubPopulationId".
			/// </summary>
			public string AllInterviewSubpopulationId { get { return "SubPopulationId"; } } 
			public string SelectedSubpopulationId { get { return "DefaultSubPopulationId"; } }
			public string WeightingId { get { return "WeightingId"; } }
			public string UniverseId { get { return "UniverseId"; } }


			public string IsOffline { get { return "IsOffLine"; } }
			/// <summary>
			/// Each Filtred pair maps to a NotAllowedQuestion column and its matching Mode column
			/// for row, column and edge.
			/// </summary>
			public string FiltredQuestionsInRowMode { get { return "NotAllowedQuestionInRowMode"; } }
			public string FiltredQuestionsInRow { get { return "NotAllowedQuestionInRow"; } }
			public string FiltredQuestionsInColMode { get { return "NotAllowedQuestionInColMode"; } }
			public string FiltredQuestionsInCol{ get { return "NotAllowedQuestionInCol"; } }
			public string FiltredQuestionsInEdgeMode { get { return "NotAllowedQuestionInEdgeMode"; } }
			public string FiltredQuestionsInEdge { get { return "NotAllowedQuestionInEdge"; } }
			public string DefaultQuestionsInRow { get { return "DefaultQuestionsInRow"; } }
			public string DefaultQuestionsInColumn { get { return "DefaultQuestionsInColumn"; } }
			public string DefaultQuestionsInEdge { get { return "DefaultQuestionsInEdge"; } }
			public string AllowedWeightings { get { return "AllowedWeighting"; } }
			public string LevelId { get { return "LevelId"; } }
			public string WaveIds { get { return "WaveIds"; } }
			public string AllowedWaves { get { return "AllowedWaveIds"; } }
			public string TabStyleId { get { return "TabStyleId"; } }
			public string ChartTemplateId { get { return "ChartTemplateId"; } }
			public string SettingsId { get { return "SettingsId"; } }


			public string LoadingOptions { get { return "LoadingOptions"; } }
			public string CaptionInTree { get { return "CaptionInTree"; } }
			public string CaptionInProfile { get { return "CaptionInProfile"; } }
			public string Scenarios { get { return "Scenarios"; } }
			public string TotalResponses { get { return "TotalResponses"; } }
		}

		/// <summary>
		/// Has no entity base; its Id property is written out here as "ImportationMapItemId". Each
		/// row pairs a source id with a current id for surveys, users and other entities.
		/// </summary>
		private class ImportationMapTable : TableSchemaBase, IImportationMapTable
		{
			public ImportationMapTable() : base("AV_ImportationMap")
			{}

			public string Id { get { return "ImportationMapItemId"; } }
			public string DatabaseGuid { get { return "DatabaseGuid"; } }
			public string SourceSurveyId { get { return "SourceSurveyId"; } }
			public string CurrentSurveyId { get { return "CurrentSurveyId"; } }
			public string SourceUserId { get { return "SourceUserId"; } }
			public string CurrentUserId { get { return "CurrentUserId"; } }
			public string EntityType { get { return "EntityType"; } }
			public string SourceEntityId { get { return "SourceEntityId"; } }
			public string CurrentEntityId { get { return "CurrentEntityId"; } }
		}

		/// <summary>
		/// ThousandSeparator maps to "ThousandsSeparator" and TwoISOLetter maps to "TwoIsoLetter".
		/// </summary>
		private class LangaugesTable : TableSchemaEntity, ILanguagesTable
		{
			public LangaugesTable() : base("AV_Language", "language", "LanguageId", "LanguageCaption")
			{
			}

			public string IsDisabled { get { return "IsDisabled"; } }
			public string DecimalSymbol { get { return "DecimalSymbol"; } }
			public string ThousandSeparator { get { return "ThousandsSeparator"; } }
			public string IsRightToLeft { get { return "IsRightToLeft"; } }
			public string TwoISOLetter { get { return "TwoIsoLetter"; } }
			public string IsTranslated { get { return "IsTranslated"; } }
		}

		private class MailTemplatesTable : TableSchemaEntity, IMailTemplatesTable
		{
			public MailTemplatesTable() : base("AV_Emails", "mailtemplate", "EmailId", "")
			{
			}

			public string Description { get { return "Description"; } }
		}

		/// <summary>
		/// Each row holds one language's version of a mail template, linked through TemplateId,
		/// which maps to the "EmailId" column.
		/// </summary>
		private class MailTemplateTranslationsTable : TableSchemaBase, IMailTemplateTranslationsTable
		{
			public MailTemplateTranslationsTable() : base("AV_EmailContent")
			{}

			public string TemplateId { get { return "EmailId"; } }
			public string LanguageId { get { return "LanguageId"; } }
			public string Subject { get { return "Subject"; } }
			public string Body { get { return "Body"; } }
			public string Priority { get { return "Priority"; } }
			public string IsHTML { get { return "isHtml"; } }
			public string IsReadReceipt { get { return "isReadReceipt"; } }
			public string Attachments { get { return "Attachments"; } }
		}

		/// <summary>
		/// Stored in "AV_FolderContent"; PortfolioId maps to "FolderId" and Order maps to
		/// "FolderContentOrder".
		/// </summary>
		private class PortfolioItemsTable : TableSchemaEntityBelongsToSurvey, IPortfolioItemsTable
		{
			public PortfolioItemsTable() : base("AV_FolderContent", "portfolioitem", "FolderContentId", "FolderContentTitle")
			{
			}

			public string Version { get { return "Version"; } }
			public string PortfolioId { get { return "FolderId"; } }
			public string Order { get { return "FolderContentOrder"; } }
			public string Definition { get { return "FolderContentDefinition"; } }
			public string LoadingOptions { get { return "LoadingOptions"; } }
			public string Type { get { return "FolderContentType"; } }
		}

		/// <summary>
		/// The internal entity name "portfolioLink" is camel-cased, unlike the lower-case names of
		/// the other descriptors.
		/// </summary>
		private class PortfolioLinksTable : TableSchemaEntityBelongsToSurvey, IPortfolioLinksTable
		{
			public PortfolioLinksTable() : base("AV_PortfolioLinks", "portfolioLink", "PortfolioLinkId", "Name")
			{
			}

			public string LinkId { get { return "LinkId"; } }
			public string Description { get { return "Description"; } }
			public string PortfolioId { get { return "PortfolioId"; } }
			public string DefaultPortfolioItemId { get { return "DefaultPortfolioItemId"; } }
			public string LayoutId { get { return "LayoutId"; } }
			public string ThemeId { get { return "ThemeId"; } }
			public string ExpireAt { get { return "ExpireAt";} }
		}

		/// <summary>
		/// Link tables from here on key their rows by PortfolioLinkId plus entity type columns and
		/// have no entity id of their own.
		/// </summary>
		private class PortfolioLinksAllowedEntitiesTable : TableSchemaBase, IPortfolioLinksAllowedEntities
		{
			public PortfolioLinksAllowedEntitiesTable() : base("AV_PortfolioLinks_AllowedEntities")
			{}

			public string PortfolioLinkId { get { return "PortfolioLinkId"; } }
			public string EntityType { get { return "EntityType"; } }
			public string EntityId { get { return "EntityId"; } }
		}

		private class PortfolioLinksDefaultEntitiesTable : TableSchemaBase, IPortfolioLinksDefaultEntitiesTable
		{
			public PortfolioLinksDefaultEntitiesTable() : base("AV_PortfolioLinks_DefaultEntities")
			{}

			public string PortfolioLinkId { get { return "PortfolioLinkId"; } }
			public string EntityType { get { return "EntityType"; } }
			public string EntityId { get { return "EntityId"; } }
		}

		private class PortfolioLinksLayoutsTable : TableSchemaEntity, IPortfolioLinksLayoutsTable
		{
			public PortfolioLinksLayoutsTable() : base("AV_PortfolioLinks_Layouts", "portfoliolinkslayouts", "PortfolioLinkLayoutId", "Name")
			{
			}

			public string PagePath { get { return "PagePath"; } }
		}

		/// <summary>
		/// Resource rows linked to a portfolio link, each with Key, Action and Title columns.
		/// </summary>
		private class PortfolioLinksResourcesTable : TableSchemaBase, IPortfolioLinksResourcesTable
		{
			public PortfolioLinksResourcesTable() : base("AV_PortfolioLinks_Resources")
			{}

			public string PortfolioLinkId { get { return "PortfolioLinkId"; } }
			public string ResourceId { get { return "ResourceId"; } }
			public string Key { get { return "Key"; } }
			public string Action { get { return "Action"; } }
			public string Title { get { return "Title"; } }
		}

		private class PortfolioLinksThemesTable : TableSchemaEntity, IPortfolioLinksThemesTable
		{
			public PortfolioLinksThemesTable() : base("AV_PortfolioLinks_Themes", "portfoliolinktheme", "PortfolioLinkThemeId", "Name")
			{
			}

			public string Definition { get { return "Definition"; } }
			public string Version { get { return "Version"; } }
		}

		/// <summary>
		/// Per-link visibility rows keyed by PortfolioLinkId and EntityType.
		/// </summary>
		private class PortfolioLinksVisibleEntitiesTable : TableSchemaBase, IPortfolioLinksVisibleEntitiesTable
		{
			public PortfolioLinksVisibleEntitiesTable() : base("AV_PortfolioLinks_VisibleEntities")
			{}

			public string PortfolioLinkId { get { return "PortfolioLinkId"; } }
			public string EntityType { get { return "EntityType"; } }
			public string Visibility { get { return "Visibility"; } }
			public string SelectionMode { get { return "SelectionMode"; } }
		}

		/// <summary>
		/// Stored in "AV_Folders" with "FolderId" and "FolderName" as id and name columns.
		/// </summary>
		private class PortfoliosTable : TableSchemaEntityBelongsToSurvey, IPortfoliosTable
		{
			public PortfoliosTable() : base("AV_Folders", "portfolio", "FolderId", "FolderName")
			{
			}

			public string Settings { get { return "Settings"; } }
			public string Version { get { return "Version"; } }
		}

		/// <summary>
		/// SurveyProfileDefinition is exposed as Definition.
		/// </summary>
		private class ProfileQuestionsTable : TableSchemaEntityBelongsToSurvey, IProfileQuestionsTable
		{
			public ProfileQuestionsTable() : base("AV_Survey_Profiles", "profile", "SurveyProfileId", "SurveyProfileName")
			{
			}

			public string Definition { get { return "SurveyProfileDefinition"; } }
			public string AsMyView { get { return "AsMyView"; } }
			public string Version { get { return "Version"; } }
		}

		/// <summary>
		/// Lives in the report store and derives from ReportTableSchemaBase, so constructing it,
		/// which InitReportTables does, reads the "Activity" schema at once. It has no audit or
		/// entity columns, so Id and the other names are spelled out here.
		/// </summary>
		private class ReportActivityTable: ReportTableSchemaBase, IReportActivityTable
		{
			public ReportActivityTable() : base("Activity")
			{}

			public string Id { get { return "Id"; } }
			public string ParentId { get { return "ParentId"; } }
			public string QueryId { get { return "QueryId"; } }
			public string Source { get { return "Source"; } }
			public string Action { get { return "Action"; } }
			public string Request { get { return "Request"; } }
			public string ResponseMeta { get { return "ResponseMeta"; } }
			public string ErrorCode { get { return "ErrorCode"; } }
			public string EntityType { get { return "EntityType"; } }
			public string EntityId { get { return "EntityId"; } }
			public string ClientTimeCreation { get { return "ClientTimeCreation"; } }
			public string ServerTimeCreation { get { return "ServerTimeCreation"; } }
			public string ElapsedTimeMs { get { return "ElapsedTimeMs"; } }
			public string SessionId { get { return "SessionId"; } }
			public string ClientAppName { get { return "ClientAppName"; } }
			public string ClientAppVersion { get { return "ClientAppVersion"; } }
			public string AjaxFrameworkVersion { get { return "AjaxFrameworkVersion"; } }
			public string HostAppName { get { return "HostAppName"; } }
			public string HostAppVersion { get { return "HostAppVersion"; } }
			public string ServerAPIVersion { get { return "ServerAPIVersion"; } }
			public string UrlReferrer { get { return "UrlReferrer"; } }
			public string IPAddress { get { return "IPAddress"; } }
			public string AVSLogId { get { return "AVSLogId"; } }
			public string AuthContext { get { return "AuthContext"; } }
			public string SurveyId { get { return "SurveyId"; } }
			public string UserId { get { return "UserId"; } }
			public string WebServerId { get { return "WebServerId"; } }
			public string AVSServerId { get { return "AVSServerId"; } }
		}

		/// <summary>
		/// Url maps to "URL" and Md5 maps to "MD5"; the descriptor itself only maps names.
		/// </summary>
		private class ResourcesTable : TableSchemaEntity, IResourcesTable
		{
			public ResourcesTable() : base("AV_Resources", "resource", "ResourceId", "Name")
			{
			}

			public string Type { get { return "Type"; } }
			public string Content { get { return "Content"; } }
			public string Url { get { return "URL"; } }
			public string FileName { get { return "FileName"; } }
			public string FileSize { get { return "FileSize"; } }
			public string Md5 { get { return "MD5"; } }
			public string Guid { get { return "GUID"; } }
		}

		private class RightsTable : TableSchemaEntity, IRightsTable
		{
			public RightsTable() : base("AV_Rights", "right", "RightId", "RightName")
			{
			}

			public string Description { get { return "Description"; } }
			public string Definition { get { return "Definition"; } }
			public string Authorizations { get { return "Authorizations"; } }
			public string Version { get { return "Version"; } }
		}

		/// <summary>
		/// Several properties rename columns: IPAddress maps to "IpAddress", Url maps to
		/// "UrlOfConnection" and DateUpdate maps to "DateOfUpdate".
		/// </summary>
		private class ServersTable : TableSchemaEntity, IServersTable
		{
			public ServersTable() : base("AV_Servers", "server", "ServerId", "ServerName")
			{
			}

			public string Description { get { return "Description"; } }
			public string Version { get { return "Version"; } }
			public string Guid { get { return "GUID"; } }
			public string ServerType { get { return "ServerType"; } }
			public string IPAddress { get { return "IpAddress"; } }
			public string Url { get { return "UrlOfConnection"; } }
			public string SyvonixVistaServerPort { get { return "SyvonixVistaServerPort"; } }
			public string SyvonixVistaServerMode { get { return "SyvonixVistaServerMode"; } }
			public string AvTasksManagerPort { get { return "AVTasksManagerPort"; } }
			public string AvTasksManagerMode { get { return "AVTasksManagerMode"; } }
			public string ServerReferenceId { get { return "ServerReferenceId"; } }
			public string SyvonixVistaServerTimeout { get { return "SyvonixVistaServerTimeout"; } }
			public string SyvonixVistaManagerPort { get { return "SyvonixVistaManagerPort"; } }
			public string SyvonixVistaWebSiteMode { get { return "SyvonixVistaWebSiteMode"; } }
			public string DateLastModified { get { return "DateLastModified"; } }
			public string DateUpdate { get { return "DateOfUpdate"; } }
			public string DisableSurveyBrowsing { get { return "DisableSurveyBrowsing"; } }
		}

		/// <summary>
		/// Subpopulation entity whose last three names are templates rather than finished column
		/// names.
		/// </summary>
		private class SubPopulationsTable : TableSchemaEntityBelongsToSurvey, ISubPopulationsTable
		{
			public SubPopulationsTable() : base("AV_Survey_SubPopulations", "subpopulation", "SubPopulationId", "Caption")
			{
			}

			public string Description { get { return "Description"; } }
			public string Version { get { return "Version"; } }
			public string Type { get { return "SubPopulationType"; } }
			public string Script { get { return "Script"; } }
			public string Logic12 { get { return "Logic12"; } }
			public string Logic14 { get { return "Logic14"; } }
			public string Logic34 { get { return "Logic34"; } }
			/// <summary>
			/// These values hold a composite-format placeholder, so they must be formatted before
			/// use; for example, string.Format("QuestionId{0}", 2) gives "QuestionId2".
			/// </summary>
			public string Questionid { get { return "QuestionId{0}"; } }
			public string ConditionType { get { return "TypeSel{0}"; } }
			public string Values { get { return "arrSel{0}"; } }
		}

		/// <summary>
		/// Survey entity exposed through Table.Surveys; not itself survey-owned, so it has no extra
		/// SurveyId property beyond its own "SurveyId" id column.
		/// </summary>
		private class SurveysTable : TableSchemaEntity, TalraRelsTable
		{
			public SurveysTable() : base("AV_Surveys", "survey", "SurveyId", "Name")
			{
			}

			public string ServerId { get { return "ServerId"; } }
			public string Description { get { return "Description"; } }
			public string CaptionInTree { get { return "CaptionInTree"; } }
			public string CaptionInProfile { get { return "CaptionInProfile"; } }
			public string ShowDK { get { return "IsShowDK"; } }
			public string ShowNA { get { return "IsShowNA"; } }
			public string DefaultLanguageId { get { return "DefaultLanguageId"; } }
			public string IsInverted { get { return "IsInverted"; } }
			public string IsHierarchy { get { return "IsHierarchy"; } }
			public string SelectDKByDefault { get { return "SelectDKByDefault"; } }
			public string SelectNAByDefault { get { return "SelectNAByDefault"; } }
			public string LastUsed { get { return "LastUsed"; } }
			public string CCASurveyId { get { return "CCASurveyId"; } }
			public string DataStorage { get { return "DataStorage"; } }
			public string CCAServerId { get { return "CCAServerId"; } }
			public string ShowCompletedOnly { get { return "ShowCompletedOnly"; } }
		}

		/// <summary>
		/// Uses the lightweight base, so these rows carry no audit columns; ConnectionString maps
		/// to the "Path" column.
		/// </summary>
		private class SurveyDataSourceTable : TableSchemaEntityBaseBelongsToSurvey, TalraRelDataSourceTable
		{
			public SurveyDataSourceTable() : base("AV_Survey_Categories", "CategoryId", "Name")
			{
			}

			public string Type { get { return "Type"; } }
			public string ConnectionString { get { return "Path"; } }
			public string Order { get { return "Order"; } }
		}

		/// <summary>
		/// ItemKey maps to the "RemovedItem" column.
		/// </summary>
		private class SurveyPackageRemovedItemsTable : TableSchemaBase, TalraRelPackageRemovedItemsTable
		{
			public SurveyPackageRemovedItemsTable() : base("AV_Package_RemovedItems")
			{}
			public string PackageId { get { return "PackageId"; } }
			public string ItemKey { get { return "RemovedItem"; } }
			public string ItemResponses { get { return "ItemResponses"; } }
		}

		/// <summary>
		/// Adds no columns beyond those inherited: audit columns, "PackageId", "Name" and
		/// "SurveyId".
		/// </summary>
		private class SurveyPackagesTable : TableSchemaEntityBelongsToSurvey, TalraRelPackagesTable
		{
			public SurveyPackagesTable() : base("AV_Packages", "surveypackage", "PackageId", "Name")
			{
			}
		}

		/// <summary>
		/// Join rows of SurveyId and LanguageId only.
		/// </summary>
		private class SurveyRemovedLanguagesTable : TableSchemaBase, TalraRelRemovedLanguagesTable
		{
			public SurveyRemovedLanguagesTable() : base("AV_Survey_RemovedLanguages")
			{}

			public string SurveyId { get { return "SurveyId"; } }
			public string LanguageId { get { return "LanguageId"; } }
		}

		private class TabStylesTable : TableSchemaEntity, ITabStylesTable
		{
			public TabStylesTable() : base("AV_TabStyles", "tabstyle", "TabStyleId", "TabStyleName")
			{
			}

			public string Version { get { return "Version"; } }
			public string Definition { get { return "Definition"; } }
			public string RootClassname { get { return "RootClassName"; } }
			public string DefaultV6 { get { return "DefaultV6"; } }
		}

		/// <summary>
		/// Task entity owned by a survey; several names differ from their columns.
		/// </summary>
		private class TasksTable : TableSchemaEntityBelongsToSurvey, ITasksTable
		{
			public TasksTable() : base("AV_Tasks", "task", "TaskId", "Name")
			{
			}

			public string Description { get { return "Description"; } }
			public string Type { get { return "Type"; } }
			public string Periodicity { get { return "Periodicity"; } }
			public string NextExecution { get { return "NextExecution"; } }
			public string IsRunning { get { return "IsRunning"; } }
			public string EmailId { get { return "EmailId"; } }
			/// <summary>
			/// LastExecution reads "LatestStarting", Wait reads "isWaitEndOfProgram", and the
			/// success and fail ids read the TaskIdWhen columns.
			/// </summary>
			public string LastExecution { get { return "LatestStarting"; } }
			public string ProgramPath { get { return "ProgramPath"; } }
			public string Parameters { get { return "Parameters"; } }
			public string Timeout { get { return "Timeout"; } }
			public string Wait { get { return "isWaitEndOfProgram"; } }
			public string SuccessTaskId { get { return "TaskIdWhenTaskSuccess"; } }
			public string FailTaskId { get { return "TaskIdWhenTaskAbort"; } }
			public string IsDisabled { get { return "IsDisabled"; } }
			public string InversionType { get { return "InversionType"; } }
		}

		/// <summary>
		/// Key and Value map to "TranslationKey" and "TranslationCaption"; Group maps to
		/// "TranslationGroupId".
		/// </summary>
		private class TranslationsTable : TableSchemaBase, ITranslationsTable
		{
			public TranslationsTable() : base("AV_Translation")
			{}

			public string Key { get { return "TranslationKey"; } }
			public string Value { get { return "TranslationCaption"; } }
			public string Group { get { return "TranslationGroupId"; } }
			public string Version { get { return "TranslationVersion"; } }
			public string LanguageId { get { return "LanguageId"; } }
			public string IsCustomized { get { return "IsCustomized"; } }
			public string PluginId { get { return "PlugInId"; } }
		}

		/// <summary>
		/// User entity; Login, Password and Email map to the "UserLogin", "UserPassword" and
		/// "UserEmail" columns.
		/// </summary>
		private class UsersTable : TableSchemaEntity, IUsersTable
		{
			public UsersTable() : base("AV_Users", "user", "UserId", "UserName")
			{
				// Runs after the TableSchemaUpdatable constructor and replaces its "UserId"
				// default, because in this table "UserId" is the entity id column.
				CreatedBy = "CreatedBy";
			}

			public string GroupId { get { return "GroupId"; } }
			public string CompanyId { get { return "CompanyId"; } }
			public string RightId { get { return "RightId"; } }
			public string LanguageId { get { return "LanguageId"; } }
			public string Login { get { return "UserLogin"; } }
			public string Password { get { return "UserPassword"; } }
			public string Email { get { return "UserEmail"; } }
			public string LastPasswordChange { get { return "DateOfPasswordChange"; } }
			public string LastConnectionAt { get { return "DateOfLastConnexion"; } }
			public string IsDisabled { get { return "IsDisabled"; } }
			public string LastKeywordSep { get { return "LatestKeyWordSeparator"; } }
			public string IsBreakLine { get { return "isUseBreakLine"; } }
			public string LastSubpopulationMode { get { return "LatestSubPopMode"; } }
			public string ProfileDefinitionViewMode { get { return "ProfileDefViewMode"; } }
			public string LastSurveyId { get { return "LatestSurveyId"; } }
			public string IsVirtual { get { return "IsVirtual"; } }
			public string SurveyDirectory { get { return "SurveyDirectory"; } }
			public string AuthenticityToken { get { return "AuthencityToken"; } }
			public string SAMAccountName { get { return "SAMAccountName"; } }
			public string DefaultSurvey { get { return "DefaultSurveyId"; } }
			public string UIPreferences { get { return "UIPreferences"; } }
			public string Guid { get { return "GUID"; } }
			public string LastSessionId { get { return "LastSessionId"; } }
			public string LastSessionActivity { get { return "LastSessionActivity"; } }
		}

		/// <summary>
		/// Rows of UserId plus ItemId and ItemType, exposed as Id and Type.
		/// </summary>
		private class UsersAdminTable : TableSchemaBase, IUsersAdminTable
		{
			public UsersAdminTable() : base("AV_Users_Admin")
			{}

			public string UserId { get { return "UserId"; } }
			public string Id { get { return "ItemId"; } }
			public string Type { get { return "ItemType"; } }
		}

		private class UsersContactsTable : TableSchemaBase, IUsersContactsTable
		{
			public UsersContactsTable() : base("AV_Users_Contacts")
			{}

			public string GroupId { get { return "GroupId"; } }
			public string UserId { get { return "UserId"; } }
			public string ContactType { get { return "ContactType"; } }
			public string ContactId { get { return "ContactId"; } }
		}

		/// <summary>
		/// Plain table whose creator column is written out here instead of inherited.
		/// </summary>
		private class UsersDefaultSharingTable : TableSchemaBase, IUsersDefaultSharingTable
		{
			public UsersDefaultSharingTable() : base("AV_Users_DefaultSharing")
			{}

			/// <summary>
			/// The creator is stored in "UserId", the same default that TableSchemaUpdatable uses.
			/// </summary>
			public string CreatedBy { get { return "UserId"; } }
			public string SurveyId { get { return "SurveyId"; } }
			public string ContactType { get { return "ContactType"; } }
			public string ContactId { get { return "ContactId"; } }
			public string Permission { get { return "Permission"; } }
			public string ResharingPermission { get { return "ReSharingPermission"; } }
		}

		/// <summary>
		/// Survey-owned sharing entity with "SharingId" as its id; its contact and permission names
		/// are borrowed from UsersDefaultSharing.
		/// </summary>
		private class UsersSharingTable : TableSchemaEntityBelongsToSurvey, IUsersSharingTable
		{
			public UsersSharingTable() : base("AV_Users_Sharing", "usersharing", "SharingId","Name")
			{}
			public string ObjectType { get { return "ObjectType"; } }
			public string ObjectId { get { return "ObjectId"; } }
			/// <summary>
			/// Reads the column names through Table.UsersDefaultSharing at call time, so that field
			/// must already be set by InitMainTables; a rename there changes both tables.
			/// </summary>
			public string ContactType { get { return Table.UsersDefaultSharing.ContactType; } }
			public string ContactId { get { return Table.UsersDefaultSharing.ContactId; } }
			public string Permission { get { return Table.UsersDefaultSharing.Permission; } }
			public string ResharingPermission { get { return Table.UsersDefaultSharing.ResharingPermission; } }
		}	
	
		/// <summary>
		/// Weighting entity owned by a survey.
		/// </summary>
		private class WeightingsTable : TableSchemaEntityBelongsToSurvey, IWeightingsTable
		{
			public WeightingsTable() : base("AV_Survey_Weightings", "weighting", "WeightingId", "Caption")
			{
			}

			public string Description { get { return "Description"; } }
			public string CategoryId { get { return "CategoryId"; } }
			/// <summary>
			/// Maps to the column spelled "WeightingInAnayseId".
			/// </summary>
			public string WeightingIdInSurveyFile { get { return "WeightingInAnayseId"; } }
		}

		/// <summary>
		/// Stored in "AV_Settings"; MergeOptions and Calculations map to their Definition columns.
		/// </summary>
		private class XTabSettingsTable : TableSchemaEntityBelongsToSurvey, IXTabSettingsTable
		{
			public XTabSettingsTable() : base("AV_Settings", "xtabsettings", "SettingsId","Caption")
			{}

			public string Version { get { return "Version"; } }
			public string MergeOptions { get { return "MergeOptionsDefinition"; } }
			public string Calculations { get { return "CalculationsDefinition"; } }
		}
	}
}
