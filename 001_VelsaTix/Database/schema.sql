-- The tables and columns that the code uses (main database: AV_*; report database: Activity),
-- in plain T-SQL. Ids are identities, flags smallint (the code writes -1/0), dates float (OLE Automation
-- dates), Activity times datetimeoffset; numbers default to 0. Load it with: mono SqlServer.exe PORT FILE --init schema.sql

CREATE TABLE [AV_Cache] (
	[expiration] float DEFAULT 0,
	[key] nvarchar(255),
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UserId] int DEFAULT 0,
	[value] ntext
);
CREATE TABLE [AV_Calculations] (
	[CalculationId] int IDENTITY(1,1) PRIMARY KEY,
	[isChecked] smallint DEFAULT 0,
	[isNotMainCalc] smallint DEFAULT 0,
	[Order] int DEFAULT 0,
	[TotalInCol] smallint DEFAULT 0,
	[TotalInRow] smallint DEFAULT 0,
	[TranslationKey] nvarchar(255),
	[Type] int DEFAULT 0
);
CREATE TABLE [AV_CCAServers] (
	[CCAServerId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[isDeleted] smallint DEFAULT 0,
	[ServerName] nvarchar(255),
	[SurveysConnectionString] ntext,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_ChartTemplates] (
	[ChartTemplateId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[Definition] ntext,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[ImageFormat] nvarchar(255),
	[isDeleted] smallint DEFAULT 0,
	[Name] nvarchar(255),
	[Source] int DEFAULT 0,
	[SourceEngine] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Companies] (
	[CompanyId] int IDENTITY(1,1) PRIMARY KEY,
	[CompanyName] nvarchar(255),
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[GUID] nvarchar(255),
	[isDeleted] smallint DEFAULT 0,
	[LanguageId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_DatabaseVersion] (
	[ChartLibraryRevision] nvarchar(255),
	[CompanyName] nvarchar(255),
	[DateLastModified] float DEFAULT 0,
	[DateOfUpdate] float DEFAULT 0,
	[GUID] nvarchar(255),
	[License] ntext,
	[Version] nvarchar(255)
);
CREATE TABLE [AV_EmailContent] (
	[Attachments] ntext,
	[Body] ntext,
	[EmailId] int DEFAULT 0,
	[isHtml] smallint DEFAULT 0,
	[isReadReceipt] smallint DEFAULT 0,
	[LanguageId] int DEFAULT 0,
	[Priority] int DEFAULT 0,
	[Subject] nvarchar(255)
);
CREATE TABLE [AV_Emails] (
	[EmailId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[isDeleted] smallint DEFAULT 0,
	[Name] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_FolderContent] (
	[FolderContentId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[FolderContentDefinition] ntext,
	[FolderContentOrder] int DEFAULT 0,
	[FolderContentTitle] nvarchar(255),
	[FolderContentType] int DEFAULT 0,
	[FolderId] int DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[LoadingOptions] ntext,
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_Folders] (
	[FolderId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[FolderName] nvarchar(255),
	[isDeleted] smallint DEFAULT 0,
	[Settings] ntext,
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_Groups] (
	[GroupId] int IDENTITY(1,1) PRIMARY KEY,
	[AlertLicenceEmail] smallint DEFAULT 0,
	[CompanyId] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[dateOfExpiration] float DEFAULT 0,
	[DefaultPlugInId] int DEFAULT 0,
	[DefaultSurveyId] int DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[DisableConcurrentUsers] smallint DEFAULT 0,
	[GroupName] nvarchar(255),
	[GUID] nvarchar(255),
	[HideAnalysisMode] smallint DEFAULT 0,
	[IsDeleted] smallint DEFAULT 0,
	[SendAlertTo] nvarchar(255),
	[TabStyleId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_GroupSurveyPackages] (
	[AllowedWaveIds] ntext,
	[AllowedWeighting] ntext,
	[CaptionInProfile] int DEFAULT 0,
	[CaptionInTree] int DEFAULT 0,
	[ChartTemplateId] int DEFAULT 0,
	[DefaultQuestionsInColumn] int DEFAULT 0,
	[DefaultQuestionsInEdge] int DEFAULT 0,
	[DefaultQuestionsInRow] int DEFAULT 0,
	[DefaultSubPopulationId] int DEFAULT 0,
	[GroupId] int DEFAULT 0,
	[IsOffLine] int DEFAULT 0,
	[LanguageId] int DEFAULT 0,
	[LevelId] int DEFAULT 0,
	[LoadingOptions] ntext,
	[NotAllowedQuestionInCol] int DEFAULT 0,
	[NotAllowedQuestionInColMode] int DEFAULT 0,
	[NotAllowedQuestionInEdge] int DEFAULT 0,
	[NotAllowedQuestionInEdgeMode] int DEFAULT 0,
	[NotAllowedQuestionInRow] int DEFAULT 0,
	[NotAllowedQuestionInRowMode] int DEFAULT 0,
	[PackageId] int DEFAULT 0,
	[Scenarios] ntext,
	[SettingsId] int DEFAULT 0,
	[SubPopulationId] int DEFAULT 0,
	[SurveyID] int DEFAULT 0,
	[TabStyleId] int DEFAULT 0,
	[TotalResponses] ntext,
	[UniverseId] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[WaveIds] ntext,
	[WeightingId] int DEFAULT 0
);
CREATE TABLE [AV_GroupSurveyPlugIn] (
	[SurveyId] int DEFAULT 0
);
CREATE TABLE [AV_ImportationMap] (
	[ImportationMapItemId] int IDENTITY(1,1) PRIMARY KEY,
	[CurrentEntityId] int DEFAULT 0,
	[CurrentSurveyId] int DEFAULT 0,
	[CurrentUserId] int DEFAULT 0,
	[DatabaseGuid] nvarchar(255),
	[EntityType] nvarchar(255),
	[SourceEntityId] int DEFAULT 0,
	[SourceSurveyId] int DEFAULT 0,
	[SourceUserId] int DEFAULT 0
);
CREATE TABLE [AV_Language] (
	[LanguageId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DecimalSymbol] nvarchar(255),
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[IsDisabled] smallint DEFAULT 0,
	[IsRightToLeft] smallint DEFAULT 0,
	[IsTranslated] smallint DEFAULT 0,
	[LanguageCaption] nvarchar(255),
	[ThousandsSeparator] nvarchar(255),
	[TwoIsoLetter] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Package_RemovedItems] (
	[ItemResponses] ntext,
	[PackageId] int DEFAULT 0,
	[RemovedItem] ntext
);
CREATE TABLE [AV_Packages] (
	[PackageId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[IsDeleted] smallint DEFAULT 0,
	[Name] nvarchar(255),
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_PlugIns] (
	[PlugInId] int IDENTITY(1,1) PRIMARY KEY,
	[name] nvarchar(255)
);
CREATE TABLE [AV_PortfolioLinks] (
	[PortfolioLinkId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DefaultPortfolioItemId] int DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[ExpireAt] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[LayoutId] int DEFAULT 0,
	[LinkId] nvarchar(255),
	[Name] nvarchar(255),
	[PortfolioId] int DEFAULT 0,
	[SurveyId] int DEFAULT 0,
	[ThemeId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_PortfolioLinks_AllowedEntities] (
	[EntityId] int DEFAULT 0,
	[EntityType] int DEFAULT 0,
	[PortfolioLinkId] int DEFAULT 0
);
CREATE TABLE [AV_PortfolioLinks_DefaultEntities] (
	[EntityId] int DEFAULT 0,
	[EntityType] int DEFAULT 0,
	[PortfolioLinkId] int DEFAULT 0
);
CREATE TABLE [AV_PortfolioLinks_Layouts] (
	[PortfolioLinkLayoutId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[Name] nvarchar(255),
	[PagePath] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_PortfolioLinks_Resources] (
	[Action] nvarchar(255),
	[Key] nvarchar(255),
	[PortfolioLinkId] int DEFAULT 0,
	[ResourceId] int DEFAULT 0,
	[Title] nvarchar(255)
);
CREATE TABLE [AV_PortfolioLinks_Themes] (
	[PortfolioLinkThemeId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[Definition] ntext,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[Name] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_PortfolioLinks_VisibleEntities] (
	[EntityType] int DEFAULT 0,
	[PortfolioLinkId] int DEFAULT 0,
	[SelectionMode] smallint DEFAULT 0,
	[Visibility] int DEFAULT 0
);
CREATE TABLE [AV_Resources] (
	[ResourceId] int IDENTITY(1,1) PRIMARY KEY,
	[Content] ntext,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[FileName] nvarchar(255),
	[FileSize] int DEFAULT 0,
	[GUID] nvarchar(255),
	[isDeleted] smallint DEFAULT 0,
	[MD5] nvarchar(255),
	[Name] nvarchar(255),
	[Type] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[URL] nvarchar(255),
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Rights] (
	[RightId] int IDENTITY(1,1) PRIMARY KEY,
	[Authorizations] ntext,
	[CreationDate] float DEFAULT 0,
	[Definition] ntext,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[isDeleted] smallint DEFAULT 0,
	[RightName] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_ScriptKeyWords] (
	[KeyWordId] int IDENTITY(1,1) PRIMARY KEY,
	[KeyWordCaption] nvarchar(255),
	[KeyWordInsertion] nvarchar(255),
	[KeyWordType] int DEFAULT 0,
	[KeyWordVersion] int DEFAULT 0,
	[LanguageId] int DEFAULT 0,
	[ToolTipTranslationKey] nvarchar(255)
);
CREATE TABLE [AV_Servers] (
	[ServerId] int IDENTITY(1,1) PRIMARY KEY,
	[AVTasksManagerMode] int DEFAULT 0,
	[AVTasksManagerPort] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DateLastModified] float DEFAULT 0,
	[DateOfUpdate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[DisableSurveyBrowsing] smallint DEFAULT 0,
	[GUID] nvarchar(255),
	[IpAddress] nvarchar(255),
	[isDeleted] smallint DEFAULT 0,
	[ServerName] nvarchar(255),
	[ServerReferenceId] int DEFAULT 0,
	[ServerType] int DEFAULT 0,
	[SyvonixVistaManagerPort] int DEFAULT 0,
	[SyvonixVistaServerMode] int DEFAULT 0,
	[SyvonixVistaServerPort] int DEFAULT 0,
	[SyvonixVistaServerTimeout] int DEFAULT 0,
	[SyvonixVistaWebSiteMode] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UrlOfConnection] nvarchar(255),
	[UserId] int DEFAULT 0,
	[Version] nvarchar(255)
);
CREATE TABLE [AV_Settings] (
	[SettingsId] int IDENTITY(1,1) PRIMARY KEY,
	[CalculationsDefinition] ntext,
	[Caption] nvarchar(255),
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[MergeOptionsDefinition] ntext,
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_Survey_Categories] (
	[CategoryId] int IDENTITY(1,1) PRIMARY KEY,
	[Name] nvarchar(255),
	[Order] int DEFAULT 0,
	[Path] ntext,
	[SurveyId] int DEFAULT 0,
	[Type] int DEFAULT 0
);
CREATE TABLE [AV_Survey_Profiles] (
	[SurveyProfileId] int IDENTITY(1,1) PRIMARY KEY,
	[AsMyView] smallint DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[SurveyId] int DEFAULT 0,
	[SurveyProfileDefinition] ntext,
	[SurveyProfileName] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_Survey_RemovedLanguages] (
	[LanguageId] int DEFAULT 0,
	[SurveyId] int DEFAULT 0
);
CREATE TABLE [AV_Survey_SubPopulations] (
	[SubPopulationId] int IDENTITY(1,1) PRIMARY KEY,
	[arrSel1] nvarchar(255),
	[arrSel2] nvarchar(255),
	[arrSel3] nvarchar(255),
	[arrSel4] nvarchar(255),
	[arrSel5] nvarchar(255),
	[arrSel6] nvarchar(255),
	[arrSel7] nvarchar(255),
	[arrSel8] nvarchar(255),
	[Caption] nvarchar(255),
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[isDeleted] smallint DEFAULT 0,
	[Logic12] int DEFAULT 0,
	[Logic14] int DEFAULT 0,
	[Logic34] int DEFAULT 0,
	[QuestionId1] int DEFAULT 0,
	[QuestionId2] int DEFAULT 0,
	[QuestionId3] int DEFAULT 0,
	[QuestionId4] int DEFAULT 0,
	[QuestionId5] int DEFAULT 0,
	[QuestionId6] int DEFAULT 0,
	[QuestionId7] int DEFAULT 0,
	[QuestionId8] int DEFAULT 0,
	[Script] ntext,
	[SubPopulationType] int DEFAULT 0,
	[SurveyId] int DEFAULT 0,
	[TypeSel1] nvarchar(255),
	[TypeSel2] nvarchar(255),
	[TypeSel3] nvarchar(255),
	[TypeSel4] nvarchar(255),
	[TypeSel5] nvarchar(255),
	[TypeSel6] nvarchar(255),
	[TypeSel7] nvarchar(255),
	[TypeSel8] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_Survey_Variables] (
	[VariableId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[LevelID] int DEFAULT 0,
	[LongCaption] nvarchar(255),
	[NumericScript] ntext,
	[Responses] ntext,
	[Shortcut] nvarchar(255),
	[SurveyId] int DEFAULT 0,
	[Type] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Survey_Weightings] (
	[WeightingId] int IDENTITY(1,1) PRIMARY KEY,
	[Caption] nvarchar(255),
	[CategoryId] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[isDeleted] smallint DEFAULT 0,
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[WeightingInAnayseId] int DEFAULT 0
);
CREATE TABLE [AV_Surveys] (
	[SurveyID] int IDENTITY(1,1) PRIMARY KEY,
	[CaptionInProfile] int DEFAULT 0,
	[CaptionInTree] int DEFAULT 0,
	[CCAServerId] int DEFAULT 0,
	[CCASurveyId] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DataStorage] int DEFAULT 0,
	[DefaultLanguageId] int DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[IsDeleted] smallint DEFAULT 0,
	[IsHierarchy] smallint DEFAULT 0,
	[IsInverted] smallint DEFAULT 0,
	[IsShowDK] smallint DEFAULT 0,
	[IsShowNA] smallint DEFAULT 0,
	[LastUsed] float DEFAULT 0,
	[name] nvarchar(255),
	[SelectDKByDefault] smallint DEFAULT 0,
	[SelectNAByDefault] smallint DEFAULT 0,
	[ServerId] int DEFAULT 0,
	[ShowCompletedOnly] smallint DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_TabStyles] (
	[TabStyleId] int IDENTITY(1,1) PRIMARY KEY,
	[APPlyTo] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DefaultV6] smallint DEFAULT 0,
	[Definition] ntext,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[RootClassName] nvarchar(255),
	[TabStyleName] nvarchar(255),
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0,
	[Version] int DEFAULT 0
);
CREATE TABLE [AV_Tasks] (
	[TaskId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[Description] ntext,
	[EmailId] int DEFAULT 0,
	[InversionType] int DEFAULT 0,
	[isDeleted] smallint DEFAULT 0,
	[IsDisabled] smallint DEFAULT 0,
	[IsRunning] smallint DEFAULT 0,
	[isWaitEndOfProgram] smallint DEFAULT 0,
	[LatestStarting] float DEFAULT 0,
	[Name] nvarchar(255),
	[NextExecution] float DEFAULT 0,
	[Parameters] ntext,
	[Periodicity] ntext,
	[PID] int DEFAULT 0,
	[ProgramPath] nvarchar(255),
	[SurveyId] int DEFAULT 0,
	[TaskIdWhenTaskAbort] int DEFAULT 0,
	[TaskIdWhenTaskSuccess] int DEFAULT 0,
	[Timeout] int DEFAULT 0,
	[Type] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Translation] (
	[IsCustomized] smallint DEFAULT 0,
	[LanguageId] int DEFAULT 0,
	[PlugInId] int DEFAULT 0,
	[TranslationCaption] ntext,
	[TranslationGroupId] int DEFAULT 0,
	[TranslationKey] nvarchar(255),
	[TranslationVersion] int DEFAULT 0
);
CREATE TABLE [AV_Users] (
	[UserId] int IDENTITY(1,1) PRIMARY KEY,
	[AuthencityToken] nvarchar(255),
	[CompanyId] int DEFAULT 0,
	[CreatedBy] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DateOfLastConnexion] float DEFAULT 0,
	[DateOfPasswordChange] float DEFAULT 0,
	[DefaultSurveyId] int DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[GroupId] int DEFAULT 0,
	[GUID] nvarchar(255),
	[isDeleted] smallint DEFAULT 0,
	[IsDisabled] smallint DEFAULT 0,
	[isUseBreakLine] smallint DEFAULT 0,
	[IsVirtual] smallint DEFAULT 0,
	[LanguageId] int DEFAULT 0,
	[LastSessionActivity] float DEFAULT 0,
	[LastSessionId] nvarchar(255),
	[LatestKeyWordSeparator] nvarchar(255),
	[LatestSubPopMode] int DEFAULT 0,
	[LatestSurveyId] int DEFAULT 0,
	[ProfileDefViewMode] int DEFAULT 0,
	[RightId] int DEFAULT 0,
	[SAMAccountName] nvarchar(255),
	[SurveyDirectory] nvarchar(255),
	[UIPreferences] ntext,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserEmail] nvarchar(255),
	[UserLogin] nvarchar(255),
	[UserName] nvarchar(255),
	[UserPassword] nvarchar(255)
);
CREATE TABLE [AV_USERS_ADMIN] (
	[ItemId] int DEFAULT 0,
	[itemType] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Users_Contacts] (
	[ContactId] int DEFAULT 0,
	[ContactType] int DEFAULT 0,
	[GroupId] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Users_DefaultSharing] (
	[ContactId] int DEFAULT 0,
	[ContactType] int DEFAULT 0,
	[Permission] int DEFAULT 0,
	[ReSharingPermission] int DEFAULT 0,
	[SurveyId] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [AV_Users_Sharing] (
	[SharingId] int IDENTITY(1,1) PRIMARY KEY,
	[ContactId] int DEFAULT 0,
	[ContactType] int DEFAULT 0,
	[CreationDate] float DEFAULT 0,
	[DeletedBy] int DEFAULT 0,
	[DeletionDate] float DEFAULT 0,
	[IsDeleted] smallint DEFAULT 0,
	[Name] nvarchar(255),
	[ObjectId] int DEFAULT 0,
	[ObjectType] nvarchar(255),
	[Permission] int DEFAULT 0,
	[ReSharingPermission] int DEFAULT 0,
	[SurveyId] int DEFAULT 0,
	[UpdateDate] float DEFAULT 0,
	[UpdatedBy] int DEFAULT 0,
	[UserId] int DEFAULT 0
);
CREATE TABLE [Activity] (
	[Id] int IDENTITY(1,1) PRIMARY KEY,
	[Action] nvarchar(255),
	[AjaxFrameworkVersion] nvarchar(255),
	[AuthContext] int DEFAULT 0,
	[AVSLogId] int DEFAULT 0,
	[AVSServerId] int DEFAULT 0,
	[ClientAppName] nvarchar(255),
	[ClientAppVersion] nvarchar(255),
	[ClientTimeCreation] datetimeoffset,
	[ElapsedTimeMs] int DEFAULT 0,
	[EntityId] int DEFAULT 0,
	[EntityType] nvarchar(255),
	[ErrorCode] int DEFAULT 0,
	[HostAppName] nvarchar(255),
	[HostAppVersion] nvarchar(255),
	[IPAddress] nvarchar(255),
	[ParentId] int DEFAULT 0,
	[QueryId] nvarchar(255),
	[Request] ntext,
	[ResponseMeta] ntext,
	[ServerAPIVersion] nvarchar(255),
	[ServerTimeCreation] datetimeoffset,
	[SessionId] nvarchar(255),
	[Source] nvarchar(255),
	[SurveyId] int DEFAULT 0,
	[UrlReferrer] nvarchar(255),
	[UserId] int DEFAULT 0,
	[WebServerId] int DEFAULT 0
);
