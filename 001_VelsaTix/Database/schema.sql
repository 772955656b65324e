-- The tables and columns that the code uses (main database: AV_*; report database: Activity),
-- in plain T-SQL. Ids are identities, flags smallint (the code writes -1/0), dates float (OLE Automation
-- dates), Activity times datetimeoffset. Load it with: mono SqlServer.exe PORT FILE --init schema.sql

CREATE TABLE [AV_Cache] (
	[expiration] float,
	[key] nvarchar(255),
	[SurveyId] int,
	[UpdateDate] float,
	[UserId] int,
	[value] ntext
);
CREATE TABLE [AV_Calculations] (
	[CalculationId] int IDENTITY(1,1) PRIMARY KEY,
	[isChecked] smallint,
	[isNotMainCalc] smallint,
	[Order] int,
	[TotalInCol] smallint,
	[TotalInRow] smallint,
	[TranslationKey] nvarchar(255),
	[Type] int
);
CREATE TABLE [AV_CCAServers] (
	[CCAServerId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[isDeleted] smallint,
	[ServerName] nvarchar(255),
	[SurveysConnectionString] ntext,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_ChartTemplates] (
	[ChartTemplateId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[Definition] ntext,
	[DeletedBy] int,
	[DeletionDate] float,
	[ImageFormat] nvarchar(255),
	[isDeleted] smallint,
	[Name] nvarchar(255),
	[Source] int,
	[SourceEngine] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_Companies] (
	[CompanyId] int IDENTITY(1,1) PRIMARY KEY,
	[CompanyName] nvarchar(255),
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[GUID] nvarchar(255),
	[isDeleted] smallint,
	[LanguageId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_DatabaseVersion] (
	[ChartLibraryRevision] nvarchar(255),
	[CompanyName] nvarchar(255),
	[DateLastModified] float,
	[DateOfUpdate] float,
	[GUID] nvarchar(255),
	[License] ntext,
	[Version] nvarchar(255)
);
CREATE TABLE [AV_EmailContent] (
	[Attachments] ntext,
	[Body] ntext,
	[EmailId] int,
	[isHtml] smallint,
	[isReadReceipt] smallint,
	[LanguageId] int,
	[Priority] int,
	[Subject] nvarchar(255)
);
CREATE TABLE [AV_Emails] (
	[EmailId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[isDeleted] smallint,
	[Name] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_FolderContent] (
	[FolderContentId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[FolderContentDefinition] ntext,
	[FolderContentOrder] int,
	[FolderContentTitle] nvarchar(255),
	[FolderContentType] int,
	[FolderId] int,
	[isDeleted] smallint,
	[LoadingOptions] ntext,
	[SurveyId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_Folders] (
	[FolderId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[FolderName] nvarchar(255),
	[isDeleted] smallint,
	[Settings] ntext,
	[SurveyId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_Groups] (
	[GroupId] int IDENTITY(1,1) PRIMARY KEY,
	[AlertLicenceEmail] smallint,
	[CompanyId] int,
	[CreationDate] float,
	[dateOfExpiration] float,
	[DefaultPlugInId] int,
	[DefaultSurveyId] int,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[DisableConcurrentUsers] smallint,
	[GroupName] nvarchar(255),
	[GUID] nvarchar(255),
	[HideAnalysisMode] smallint,
	[IsDeleted] smallint,
	[SendAlertTo] nvarchar(255),
	[TabStyleId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_GroupSurveyPackages] (
	[AllowedWaveIds] ntext,
	[AllowedWeighting] ntext,
	[CaptionInProfile] int,
	[CaptionInTree] int,
	[ChartTemplateId] int,
	[DefaultQuestionsInColumn] ntext,
	[DefaultQuestionsInEdge] ntext,
	[DefaultQuestionsInRow] ntext,
	[DefaultSubPopulationId] int,
	[GroupId] int,
	[IsOffLine] smallint,
	[LanguageId] int,
	[LevelId] int,
	[LoadingOptions] ntext,
	[NotAllowedQuestionInCol] ntext,
	[NotAllowedQuestionInColMode] int,
	[NotAllowedQuestionInEdge] ntext,
	[NotAllowedQuestionInEdgeMode] int,
	[NotAllowedQuestionInRow] ntext,
	[NotAllowedQuestionInRowMode] int,
	[PackageId] int,
	[Scenarios] ntext,
	[SettingsId] int,
	[SubPopulationId] int,
	[SurveyID] int,
	[TabStyleId] int,
	[TotalResponses] int,
	[UniverseId] int,
	[UserId] int,
	[WaveIds] ntext,
	[WeightingId] int
);
CREATE TABLE [AV_GroupSurveyPlugIn] (
	[SurveyId] int
);
CREATE TABLE [AV_ImportationMap] (
	[ImportationMapItemId] int IDENTITY(1,1) PRIMARY KEY,
	[CurrentEntityId] int,
	[CurrentSurveyId] int,
	[CurrentUserId] int,
	[DatabaseGuid] nvarchar(255),
	[EntityType] int,
	[SourceEntityId] int,
	[SourceSurveyId] int,
	[SourceUserId] int
);
CREATE TABLE [AV_Language] (
	[LanguageId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DecimalSymbol] nvarchar(255),
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[IsDisabled] smallint,
	[IsRightToLeft] smallint,
	[IsTranslated] smallint,
	[LanguageCaption] nvarchar(255),
	[ThousandsSeparator] nvarchar(255),
	[TwoIsoLetter] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_Package_RemovedItems] (
	[ItemResponses] ntext,
	[PackageId] int,
	[RemovedItem] ntext
);
CREATE TABLE [AV_Packages] (
	[PackageId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[IsDeleted] smallint,
	[Name] nvarchar(255),
	[SurveyId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_PlugIns] (
	[PlugInId] int IDENTITY(1,1) PRIMARY KEY,
	[name] nvarchar(255)
);
CREATE TABLE [AV_PortfolioLinks] (
	[PortfolioLinkId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DefaultPortfolioItemId] int,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[ExpireAt] float,
	[isDeleted] smallint,
	[LayoutId] int,
	[LinkId] nvarchar(255),
	[Name] nvarchar(255),
	[PortfolioId] int,
	[SurveyId] int,
	[ThemeId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_PortfolioLinks_AllowedEntities] (
	[EntityId] int,
	[EntityType] int,
	[PortfolioLinkId] int
);
CREATE TABLE [AV_PortfolioLinks_DefaultEntities] (
	[EntityId] int,
	[EntityType] int,
	[PortfolioLinkId] int
);
CREATE TABLE [AV_PortfolioLinks_Layouts] (
	[PortfolioLinkLayoutId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[Name] nvarchar(255),
	[PagePath] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_PortfolioLinks_Resources] (
	[Action] nvarchar(255),
	[Key] nvarchar(255),
	[PortfolioLinkId] int,
	[ResourceId] int,
	[Title] nvarchar(255)
);
CREATE TABLE [AV_PortfolioLinks_Themes] (
	[PortfolioLinkThemeId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[Definition] ntext,
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[Name] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_PortfolioLinks_VisibleEntities] (
	[EntityType] int,
	[PortfolioLinkId] int,
	[SelectionMode] smallint,
	[Visibility] int
);
CREATE TABLE [AV_Resources] (
	[ResourceId] int IDENTITY(1,1) PRIMARY KEY,
	[Content] ntext,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[FileName] nvarchar(255),
	[FileSize] int,
	[GUID] nvarchar(255),
	[isDeleted] smallint,
	[MD5] nvarchar(255),
	[Name] nvarchar(255),
	[Type] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[URL] nvarchar(255),
	[UserId] int
);
CREATE TABLE [AV_Rights] (
	[RightId] int IDENTITY(1,1) PRIMARY KEY,
	[Authorizations] ntext,
	[CreationDate] float,
	[Definition] ntext,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[isDeleted] smallint,
	[RightName] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_ScriptKeyWords] (
	[KeyWordId] int IDENTITY(1,1) PRIMARY KEY,
	[KeyWordCaption] nvarchar(255),
	[KeyWordInsertion] nvarchar(255),
	[KeyWordType] int,
	[KeyWordVersion] int,
	[LanguageId] int,
	[ToolTipTranslationKey] nvarchar(255)
);
CREATE TABLE [AV_Servers] (
	[ServerId] int IDENTITY(1,1) PRIMARY KEY,
	[AVTasksManagerMode] int,
	[AVTasksManagerPort] int,
	[CreationDate] float,
	[DateLastModified] float,
	[DateOfUpdate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[DisableSurveyBrowsing] smallint,
	[GUID] nvarchar(255),
	[IpAddress] nvarchar(255),
	[isDeleted] smallint,
	[ServerName] nvarchar(255),
	[ServerReferenceId] int,
	[ServerType] int,
	[SyvonixVistaManagerPort] int,
	[SyvonixVistaServerMode] int,
	[SyvonixVistaServerPort] int,
	[SyvonixVistaServerTimeout] int,
	[SyvonixVistaWebSiteMode] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UrlOfConnection] nvarchar(255),
	[UserId] int,
	[Version] nvarchar(255)
);
CREATE TABLE [AV_Settings] (
	[SettingsId] int IDENTITY(1,1) PRIMARY KEY,
	[CalculationsDefinition] ntext,
	[Caption] nvarchar(255),
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[MergeOptionsDefinition] ntext,
	[SurveyId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_Survey_Categories] (
	[CategoryId] int IDENTITY(1,1) PRIMARY KEY,
	[Name] nvarchar(255),
	[Order] int,
	[Path] ntext,
	[SurveyId] int,
	[Type] int
);
CREATE TABLE [AV_Survey_Profiles] (
	[SurveyProfileId] int IDENTITY(1,1) PRIMARY KEY,
	[AsMyView] smallint,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[SurveyId] int,
	[SurveyProfileDefinition] ntext,
	[SurveyProfileName] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_Survey_RemovedLanguages] (
	[LanguageId] int,
	[SurveyId] int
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
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[isDeleted] smallint,
	[Logic12] int,
	[Logic14] int,
	[Logic34] int,
	[QuestionId1] int,
	[QuestionId2] int,
	[QuestionId3] int,
	[QuestionId4] int,
	[QuestionId5] int,
	[QuestionId6] int,
	[QuestionId7] int,
	[QuestionId8] int,
	[Script] ntext,
	[SubPopulationType] int,
	[SurveyId] int,
	[TypeSel1] nvarchar(255),
	[TypeSel2] nvarchar(255),
	[TypeSel3] nvarchar(255),
	[TypeSel4] nvarchar(255),
	[TypeSel5] nvarchar(255),
	[TypeSel6] nvarchar(255),
	[TypeSel7] nvarchar(255),
	[TypeSel8] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_Survey_Variables] (
	[VariableId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[LevelID] int,
	[LongCaption] nvarchar(255),
	[NumericScript] ntext,
	[Responses] ntext,
	[Shortcut] nvarchar(255),
	[SurveyId] int,
	[Type] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_Survey_Weightings] (
	[WeightingId] int IDENTITY(1,1) PRIMARY KEY,
	[Caption] nvarchar(255),
	[CategoryId] int,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[isDeleted] smallint,
	[SurveyId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[WeightingInAnayseId] int
);
CREATE TABLE [AV_Surveys] (
	[SurveyID] int IDENTITY(1,1) PRIMARY KEY,
	[CaptionInProfile] int,
	[CaptionInTree] int,
	[CCAServerId] int,
	[CCASurveyId] int,
	[CreationDate] float,
	[DataStorage] int,
	[DefaultLanguageId] int,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[IsDeleted] smallint,
	[IsHierarchy] smallint,
	[IsInverted] smallint,
	[IsShowDK] smallint,
	[IsShowNA] smallint,
	[LastUsed] float,
	[name] nvarchar(255),
	[SelectDKByDefault] smallint,
	[SelectNAByDefault] smallint,
	[ServerId] int,
	[ShowCompletedOnly] smallint,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_TabStyles] (
	[TabStyleId] int IDENTITY(1,1) PRIMARY KEY,
	[APPlyTo] int,
	[CreationDate] float,
	[DefaultV6] smallint,
	[Definition] ntext,
	[DeletedBy] int,
	[DeletionDate] float,
	[isDeleted] smallint,
	[RootClassName] nvarchar(255),
	[TabStyleName] nvarchar(255),
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int,
	[Version] int
);
CREATE TABLE [AV_Tasks] (
	[TaskId] int IDENTITY(1,1) PRIMARY KEY,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[Description] ntext,
	[EmailId] int,
	[InversionType] int,
	[isDeleted] smallint,
	[IsDisabled] smallint,
	[IsRunning] smallint,
	[isWaitEndOfProgram] smallint,
	[LatestStarting] float,
	[Name] nvarchar(255),
	[NextExecution] float,
	[Parameters] ntext,
	[Periodicity] ntext,
	[PID] int,
	[ProgramPath] nvarchar(255),
	[SurveyId] int,
	[TaskIdWhenTaskAbort] int,
	[TaskIdWhenTaskSuccess] int,
	[Timeout] int,
	[Type] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [AV_Translation] (
	[IsCustomized] smallint,
	[LanguageId] int,
	[PlugInId] int,
	[TranslationCaption] ntext,
	[TranslationGroupId] int,
	[TranslationKey] nvarchar(255),
	[TranslationVersion] int
);
CREATE TABLE [AV_Users] (
	[UserId] int IDENTITY(1,1) PRIMARY KEY,
	[AuthencityToken] nvarchar(255),
	[CompanyId] int,
	[CreatedBy] int,
	[CreationDate] float,
	[DateOfLastConnexion] float,
	[DateOfPasswordChange] float,
	[DefaultSurveyId] int,
	[DeletedBy] int,
	[DeletionDate] float,
	[GroupId] int,
	[GUID] nvarchar(255),
	[isDeleted] smallint,
	[IsDisabled] smallint,
	[isUseBreakLine] smallint,
	[IsVirtual] smallint,
	[LanguageId] int,
	[LastSessionActivity] float,
	[LastSessionId] nvarchar(255),
	[LatestKeyWordSeparator] nvarchar(255),
	[LatestSubPopMode] int,
	[LatestSurveyId] int,
	[ProfileDefViewMode] int,
	[RightId] int,
	[SAMAccountName] nvarchar(255),
	[SurveyDirectory] nvarchar(255),
	[UIPreferences] ntext,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserEmail] nvarchar(255),
	[UserLogin] nvarchar(255),
	[UserName] nvarchar(255),
	[UserPassword] nvarchar(255)
);
CREATE TABLE [AV_USERS_ADMIN] (
	[ItemId] int,
	[itemType] int,
	[UserId] int
);
CREATE TABLE [AV_Users_Contacts] (
	[ContactId] int,
	[ContactType] int,
	[GroupId] int,
	[UserId] int
);
CREATE TABLE [AV_Users_DefaultSharing] (
	[ContactId] int,
	[ContactType] int,
	[Permission] int,
	[ReSharingPermission] int,
	[SurveyId] int,
	[UserId] int
);
CREATE TABLE [AV_Users_Sharing] (
	[SharingId] int IDENTITY(1,1) PRIMARY KEY,
	[ContactId] int,
	[ContactType] int,
	[CreationDate] float,
	[DeletedBy] int,
	[DeletionDate] float,
	[IsDeleted] smallint,
	[Name] nvarchar(255),
	[ObjectId] int,
	[ObjectType] nvarchar(255),
	[Permission] int,
	[ReSharingPermission] int,
	[SurveyId] int,
	[UpdateDate] float,
	[UpdatedBy] int,
	[UserId] int
);
CREATE TABLE [Activity] (
	[Id] int IDENTITY(1,1) PRIMARY KEY,
	[Action] nvarchar(255),
	[AjaxFrameworkVersion] nvarchar(255),
	[AuthContext] int,
	[AVSLogId] int,
	[AVSServerId] int,
	[ClientAppName] nvarchar(255),
	[ClientAppVersion] nvarchar(255),
	[ClientTimeCreation] datetimeoffset,
	[ElapsedTimeMs] int,
	[EntityId] int,
	[EntityType] nvarchar(255),
	[ErrorCode] int,
	[HostAppName] nvarchar(255),
	[HostAppVersion] nvarchar(255),
	[IPAddress] nvarchar(255),
	[ParentId] int,
	[QueryId] nvarchar(255),
	[Request] ntext,
	[ResponseMeta] ntext,
	[ServerAPIVersion] nvarchar(255),
	[ServerTimeCreation] datetimeoffset,
	[SessionId] nvarchar(255),
	[Source] nvarchar(255),
	[SurveyId] int,
	[UrlReferrer] nvarchar(255),
	[UserId] int,
	[WebServerId] int
);
