using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace TelneNo.DbMap
{
        /// <summary>
		/// Fields and table names to control caching mechanism. ⇒ table CACHE;
		/// </summary>
		public sealed class AV_CACHE
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Cache";
			/// <summary>
			/// Key to identify the cached element
			/// </summary>
			public const string KEY				= "key";
            /// <summary>
			/// Value for the key
			/// </summary>
			public const string VALUE		    = "value";
            /// <summary>
			/// Expiration date of the cache element
			/// </summary>
            public const string EXPIRATION      = "expiration"; 
		}
		/// <summary>
		/// Fields and table names which describe a company. ⇒ table Companies;
		/// </summary>
		public sealed class AV_COMPANIES
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Companies";
			/// <summary>
			/// The id of the company
			/// </summary>
			public const string ID				= "CompanyId";
			/// <summary>
			/// The name of the company
			/// </summary>
			public const string NAME			= "CompanyName";
			/// <summary>
			/// The description of the company.
			/// </summary>
			public const string DESCRIPTION		= "Description";
		}

		/// <summary>
		/// Fields and table names which describe a Group. ⇒ Groups table;
		/// </summary>
		public sealed class AV_GROUPS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Groups";
			/// <summary>
			/// The id of the group.
			/// </summary>
			public const string ID				= "GroupId";
			/// <summary>
			/// The name of the group.
			/// </summary>
			public const string NAME			= "GroupName";
			/// <summary>
			/// The company id which the group belongs to.
			/// </summary>
			public const string COMPANY_ID		= "CompanyId";
			/// <summary>
			/// The description of the group.
			/// </summary>
			public const string DESCRIPTION		= "Description";
			/// <summary>
			/// The default tab style id of the group.
			/// </summary>
			public const string DEFAULT_TAB_STYLE = "TabStyleId";
			/// <summary>
			/// The default survey id of the group.
			/// </summary>
			public const string DEFAULT_SURVEY	= "DefaultSurveyId";
            /// <summary>
			/// The id of the plugin opened by default with this group
			/// </summary>
			public const string DEFAULT_PLUGIN	= "DefaultPlugInId";
            /// <summary>
			/// The email address notified when the license expires
			/// </summary>
			public const string LICENCE_EMAIL	= "AlertLicenceEmail";
            /// <summary>
			/// The licence expiration date
			/// </summary>
			public const string LICENCE_EXPIRATION	= "dateOfExpiration";
            /// <summary>
			/// The id email template
			/// </summary>
			public const string LICENCE_SENDTO	= "SendAlertTo";
            /// <summary>
			/// Hide or display analysis button;
			/// </summary>
			public const string HIDE_ANALYSIS	= "HideAnalysisMode";
		}
		/// <summary>
		/// Fields and table names which describe a user. ⇒ Users table;
		/// </summary>
		public sealed class AV_USERS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Users";
			/// <summary>
			/// The id of the user.
			/// </summary>
			public const string ID				= "UserId";
			/// <summary>
			/// The name of the user.
			/// </summary>
			public const string NAME			= "UserName";
			/// <summary>
			/// The creator of the user. Can be null.
			/// </summary>
			public const string CREATED_BY		= "CreatedBy";
			/// <summary>
			/// The group id of the user.
			/// </summary>
			public const string GROUP_ID		= "GroupId";
			/// <summary>
			/// The company id of the user.
			/// </summary>
			public const string COMPANY_ID		= "CompanyId";
			/// <summary>
			/// The right id of the user.
			/// </summary>
			public const string RIGHT_ID 		= "RightId";
			/// <summary>
			/// The default language id of the user.
			/// </summary>
			public const string LANGUAGE_ID		= "LanguageId";
			/// <summary>
			/// The login of the user.
			/// </summary>
			public const string LOGIN			= "UserLogin";
			/// <summary>
			/// The password of the user.
			/// </summary>
			public const string PASSWORD		= "UserPassword";
			/// <summary>
			/// The email of the user.
			/// </summary>
			public const string EMAIL			= "UserEmail";
			/// <summary>
			/// The last password change date of the user.
			/// </summary>
			public const string LAST_PASSWORD_CHANGE = "DateOfPasswordChange";
			/// <summary>
			/// The last connection date of the user.
			/// </summary>
			public const string LAST_CONNEXION_DATE = "DateOfLastConnexion";
			/// <summary>
			/// Specify if user is disabled
			/// </summary>
			public const string IS_DISABLED		= "IsDisabled";
			/// <summary>
			/// LatestKeyWordSeparator of the user
			/// </summary>
			public const string LAST_KEYWORD_SEP	= "LatestKeyWordSeparator";
			/// <summary>
			/// isUseBreakLine of the user
			/// </summary>
			public const string IS_BREAK_LINE	= "isUseBreakLine";
            /// <summary>
			/// Lastest SubPop mode
			/// </summary>
			public const string LAST_SUBPOPULATION_MODE	= "LatestSubPopMode";
            /// <summary>
			/// Profile definition view mode;
			/// </summary>
			public const string PROFILE_DEFINITION_VIEW_MODE	= "ProfileDefViewMode";
            /// <summary>
			/// Lastest surevey id
			/// </summary>
			public const string LAST_SURVEY_ID	= "LatestSurveyId";
            /// <summary>
			/// isVirtual
			/// </summary>
			public const string IS_VIRTUAL	= "IsVirtual";
            /// <summary>
			/// Survey directory
			/// </summary>
			public const string SURVEY_DIRECTORY	= "SurveyDirectory";
            /// <summary>
			/// The authentication token
			/// </summary>
			public const string AUTHENTICITY_TOKEN	= "AuthencityToken";

            /// <summary>
			/// Contient le Login que l'utilisateur doit utiliser sous Windows
			/// Nul s'il n'y a pas de connexion automatique entre l'application et Windows
			/// </summary>
			public const string SAM_ACCOUNT_NAME = "SAMAccountName";
            /// <summary>
			/// The Survey Id bind to the user. Null if no survey was bind for the user.
			/// </summary>
            public const string DEFAULT_SURVEY = "DefaultSurveyId";
            /// <summary>
			/// UI preferences of the user;
			/// </summary>
			public const string UI_PREFERENCES = "UIPreferences";
		}

		/// <summary>
		/// Fields and table names which describe a user/user(Database) contact ⇒ Users_Contacts table;
		/// </summary>
		public sealed class AV_USERS_CONTACTS
		{
			/// <summary>
			/// The name of the Table
			/// </summary>
			public const String TABLE_NAME = "AV_Users_Contacts";
            /// <summary>
            /// The id of the group to which the contact object belongs
            /// </summary>
            public const String GROUP_ID = "GroupId";
			/// <summary>
			/// The Id of the user to which the contact are attached
			/// </summary>
			public const String USER_ID = "UserId";
			/// <summary>
			/// The type of the contact 
			/// </summary>
			public const String CONTACT_TYPE = "ContactType";
			/// <summary>
			/// The Id of the contact object
			/// </summary>
			public const String CONTACT_ID = "ContactId";
		}
        /// <summary>
        /// Fields and table names which describe a user/user(Database) sharing ⇒ Users_Sharing;
        /// </summary>
        public sealed class AV_USERS_SHARING
        {
            /// <summary>
            /// The name of the Table
            /// </summary>
            public const String TABLE_NAME = "AV_Users_Sharing";
            /// <summary>
            /// The Id of the SHaring
            /// </summary>
            public const String ID = "SharingId";
            /// <summary>
            /// The name given to the sharing (for easier handling in admin)
            /// </summary>
            public const String NAME = "Name";
            /// <summary>
            /// The type of the sharing object
            /// </summary>
            public const String OBJECT_TYPE = "ObjectType";
            /// <summary>
            /// The Id of the shared object
            /// </summary>
            public const String OBJECT_ID = "ObjectId";
            /// <summary>
            /// The type of the contact receive the rights
            /// </summary>
            public const String CONTACT_TYPE = "ContactType";
            /// <summary>
            ///Id of the contact in the table for that contact type (AV_Groups,AV_users,AV_Companies)
            /// </summary>
            public const String CONTACT_ID = "ContactId";
            /// <summary>
            /// The partage autorisé, partage refusé ou pas de partage sur un object spécifique
            /// </summary>
            public const String PERMISSION = "Permission";
            /// <summary>
            /// Le droits remplacés pour shared / to share
            /// </summary>
            public const String RESHARING_PERMISSION = "ReSharingPermission";
        }

        /// <summary>
        /// Fields and table names which describe a user/user(Database) default sharing ⇒ Users_Default_Sharing;
        /// </summary>
        public sealed class AV_USERS_DEFAULT_SHARING
        {
            /// <summary>
            /// The name of the Table
            /// </summary>
            public const String TABLE_NAME = "AV_Users_DefaultSharing";
            /// <summary>
            /// The type of the contact receiveing the right in that default sharing
            /// </summary>
            public const String CONTACT_TYPE = "ContactType";
            /// <summary>
            ///Id of the contact in the table for that contact type (AV_Groups,AV_users,AV_Companies)
            /// </summary>
            public const String CONTACT_ID = "ContactId";
            /// <summary>
            /// The partage autorisé, partage refusé ou pas de partage sur un object spécifique
            /// </summary>
            public const String PERMISSION = "Permission";
            /// <summary>
            /// Le droits remplacés pour shared / to share
            /// </summary>
            public const String RESHARING_PERMISSION = "ReSharingPermission";
        }

        /// <summary>
		/// Fields and table names which describe the administration of an object. ⇒ USERS_ADMIN table;
		/// </summary>
		public abstract class AV_USERS_ADMIN
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_USERS_ADMIN";
			/// <summary>
			/// The id of the user.
			/// </summary>
			public const string USER_ID			= "UserId";
			/// <summary>
			/// The id of the object.
			/// </summary>
			public const string ID				= "ItemId";
			/// <summary>
			/// The type of the object. It's the name of the table.
			/// </summary>
			public const string TYPE			= "ItemType";
		}

		/// <summary>
		/// Fields and table names which describe rights on a user or survey. ⇒ RIGHTS table;
		/// </summary>
		public abstract class AV_RIGHTS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Rights";
			/// <summary>
			/// The id of the right
			/// </summary>
			public const string ID				= "RightId";
			/// <summary>
			/// The name of the right
			/// </summary>
			public const string NAME			= "RightName";
			/// <summary>
			/// Short description of right
			/// </summary>
			public const string DESCRIPTION		= "Description";
			/// <summary>
			/// Definition
			/// </summary>
			public const string DEFINITION		= "Definition";
            /// <summary>
			/// Authorizations
			/// </summary>
			public const string AUTHORIZATIONS  = "Authorizations";
		}

		/// <summary>
		/// Fields and table names which describe the active languages. ⇒ LANGUAGE table;
		/// </summary>
		public abstract class AV_LANGUAGES
		{
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Language";
			/// <summary>
			/// The id of the language
			/// </summary>
			public const string ID				= "LanguageId";
			/// <summary>
			/// The caption of the language
			/// </summary>
			public const string NAME			= "LanguageCaption";
			/// <summary>
			/// Is this language usable ?
			/// </summary>
			public const string IS_DISABLED	    = "IsDisabled";
            /// <summary>
            /// The symbol used as decimal separator
            /// </summary>
			public const string DECIMAL_SYMBOL		= "DecimalSymbol";
            /// <summary>
			/// The symbol used as thousands separator
			/// </summary>
			public const string THOUSAND_SEPARATOR	= "ThousandsSeparator";
            /// <summary>
            /// Is Right to left (Arabic)
            /// </summary>
            public const string IS_RIGHT_TO_LEFT = "IsRightToLeft"; 
            /// <summary>
            /// Two Iso letter of language
            /// </summary>
            public const string TWO_ISO_LETTER = "TwoIsoLetter"; 
            /// <summary>
            /// Is the language fully translated
            /// </summary>
            public const string IS_TRANSLATED = "IsTranslated"; 
		}

		/// <summary>
		/// Fields and table names which contain translation for qdesign Web UI. ⇒ TRANSLATION table;
		/// </summary>
		public abstract class AV_TRANSLATIONS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Translation";
			/// <summary>
			/// The key of the translation.
			/// </summary>
			public const string KEY				= "TranslationKey";
			/// <summary>
			/// The caption of the translation.
			/// </summary>
			public const string VALUE			= "TranslationCaption";
			/// <summary>
			/// The translation group id.
			/// </summary>
			public const string GROUP			= "TranslationGroupId";
			/// <summary>
			/// The translation version.
			/// </summary>
			public const string VERSION		    = "TranslationVersion";
			/// <summary>
			/// The language of the translation.
			/// </summary>
			public const string LANGUAGE_ID	    = "LanguageId";
			/// <summary>
			/// Is the translation customized for the application ?
			/// </summary>
			public const string IS_CUSTOMIZED	    = "IsCustomized";
			/// <summary>
			/// The id of the plugin which the translation belongs to.;
			/// </summary>
			public const string PLUGIN_ID	    = "PlugInId";
		}

        /// <summary>
		/// Fields and table names for script keywords. ⇒ ScriptKeyWords table;
		/// </summary>
		public sealed class AV_SCRIPT_KEYWORDS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_ScriptKeyWords";
			/// <summary>
			/// The id of the keyword.
			/// </summary>
			public const string ID				= "KeyWordId";
			/// <summary>
			/// The caption of the keyword.
			/// </summary>
			public const string NAME			= "KeyWordCaption";
			/// <summary>
			/// The language id of the keyword.
			/// </summary>
			public const string LANGUAGE_ID		= "LanguageId";
			/// <summary>
			/// The keyword to insert in the script.
			/// </summary>
			public const string KEYWORD 		= "KeyWordInsertion";
			/// <summary>
			/// The translation key of the tooltip.
			/// </summary>
			public const string TOOLTIP_TRANSLATION_KEY= "ToolTipTranslationKey";
			/// <summary>
			/// The type of this keyword.
			/// </summary>
			public const string TYPE		    = "KeyWordType";			
			/// <summary>
			/// The version of the keyword.
			/// </summary>
			public const string VERSION		    = "KeyWordVersion";
		}

        /// <summary>
		/// Fields and table names to describe mail template. ⇒ MAILTEMPLATE table;
		/// </summary>
		public sealed class AV_MAILTEMPLATE
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Emails";
			/// <summary>
			/// The id of the Email
			/// </summary>
			public const string ID				= "EmailId";
			/// <summary>
			/// The name of the Email
			/// </summary>
			public const string NAME			= "Name";
		}

        /// <summary>
		/// Fields and table names to describe mail translated information. ⇒ MAIL_TRANSLATION table;
		/// </summary>
		public sealed class AV_MAILTEMPLATE_TRANSLATION
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_EmailContent";
			/// <summary>
			/// The id of the Email
			/// </summary>
			public const string TEMPLATE_ID	= "EmailId";
			/// <summary>
			/// The id of the Identifier of Language.
			/// </summary>
			public const string LANGUAGE_ID	= "LanguageId";
			/// <summary>
			/// The Email subject
			/// </summary>
			public const string SUBJECT		= "Subject";
			/// <summary>
			/// The Email body content
			/// </summary>
			public const string BODY			= "Body";
			/// <summary>
			/// The Email priority
			/// </summary>
			public const string PRIORITY	    = "Priority";
            /// <summary>
             /// is the emails body content in html format
             /// </summary>
            public const string IS_HTML = "isHtml";
			/// <summary>
			///  Should I need to read of the Email.
			/// </summary>
			public const string IS_READ_RECEIPT = "isReadReceipt";
			/// <summary>
			/// Attachments of the Email.
			/// </summary>
			public const string ATTACHMENTS	    = "Attachments";
		}

        /// <summary>
		/// Fields and table names to describe tasks. ⇒ AV_TASKS table;
		/// </summary>
		public sealed class AV_TASKS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Tasks";
			/// <summary>
			/// The id of the Task
			/// </summary>
			public const string ID				= "TaskId";
			/// <summary>
			/// The name of the Task
			/// </summary>
			public const string NAME			= "Name";
			/// <summary>
			/// The type of the Task 
			/// </summary>
			public const string TYPE			= "Type";
			/// <summary>
			/// The periodicity of the Task ...
			/// </summary>
			public const string PERIODICITY	    = "Periodicity";
			/// <summary>
			/// The date/hour of the next running date of the Task
			/// </summary>
			public const string NEXT_EXECUTION  = "NextExecution";
			/// <summary>
			/// if is running ?
			/// </summary>
			public const string IS_RUNNING	    = "IsRunning";
			/// <summary>
			/// Optionnel - Level 3, 4, 5
			/// </summary>
			public const string EMAIL_ID		= "EmailId";
			/// <summary>
			/// The date/hour of the latest execution
			/// </summary>
			public const string LAST_EXECUTION  = "LatestStarting";
			/// <summary>
			/// Optionnel - Level 5
			/// </summary>
			public const string PROGRAM_PATH	= "ProgramPath";
			/// <summary>
			/// Optionnel - Level 5
			/// </summary>
			public const string PARAMETERS	    = "Parameters";
			/// <summary>
			/// Optionnel - Level 5
			/// </summary>
			public const string TIMEOUT		    = "Timeout";
			/// <summary>
            /// Wait for the end of the launched program
			/// </summary>
			public const string WAIT			= "isWaitEndOfProgram";

            /// <summary>
            /// Next task to execute when this one succeeds;
            /// </summary>
            public const string SUCCESS_TASK_ID = "TaskIdWhenTaskSuccess";
            
            /// <summary>
            /// Next task to execute when this one fails;
            /// </summary>
            public const string FAIL_TASK_ID = "TaskIdWhenTaskAbort";

            /// <summary>
            /// Is the task disabled
            /// </summary>
            public const string IS_DISABLED = "IsDisabled";

            /// <summary>
            /// Process ID of the scheduled program;
            /// </summary>
            public const string PID = "PID";
		}


		/// <summary>
		/// Fields and table names which describe a survey. ⇒ SURVEYS table;
		/// </summary>
		public sealed class AV_SURVEYS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		    = "AV_Surveys";
			/// <summary>
			/// The id of the survey
			/// </summary>
			public const string ID				    = "SurveyId";
			/// <summary>
			/// The name of the survey
			/// </summary>
			public const string NAME			    = "Name";
			/// <summary>
			/// The server id of the survey
			/// </summary>
			public const string SERVER_ID		    = "ServerId";
			/// <summary>
			/// The remaining survey columns hold display captions and the DK/NA visibility flags.
			/// Only the string values matter to queries.
			/// </summary>
			public const string DESCRIPTION		    = "Description";
			public const string CAPTION_IN_TREE	    = "CaptionInTree";
			public const string CAPTION_IN_PROFILE	= "CaptionInProfile";
			/// <summary>
			/// Pairs with SELECT_DK_BY_DEFAULT: this flag shows DK responses, and the other one
			/// preselects them.
			/// </summary>
			public const string SHOW_DK			    = "IsShowDK";
			public const string SHOW_NA			    = "IsShowNA";
			/// <summary>
			/// The default language id of the survey
			/// </summary>
			public const string DEFAULT_LANGUAGE_ID = "DefaultLanguageId";
			/// <summary>
			/// Is the survey inverted ?
			/// </summary>
			public const string IS_INVERTED = "IsInverted";
			/// <summary>
			/// Is an hierarchical survey ?
			/// </summary>
			public const string IS_HIERARCHY = "IsHierarchy";
			/// <summary>
			/// DK sont sélectionnés par défaut 
			/// </summary>
			public const string SELECT_DK_BY_DEFAULT = "SelectDKByDefault";
			/// <summary>
			/// NA sont sélectionnés par défaut 
			/// </summary>
			public const string SELECT_NA_BY_DEFAULT = "SelectNAByDefault";
            /// <summary>
			/// Date of last use of the survey
			/// </summary>
			public const string LAST_USED = "LastUsed";
			/// <summary>
			/// GUID de l'enquête d'origine (obtenu par CCACommonWS)
			/// </summary>
			public const string CCA_SURVEY_ID = "CCASurveyId";
			/// <summary>
			/// Column names must match the database exactly, because these strings are concatenated
			/// into queries.
			/// </summary>
			public const string DATA_STORAGE = "DataStorage";
			/// <summary>
			/// Holds the id of a row in AV_CCAServers, whose key column has the same name.
			/// </summary>
			public const string CCA_SERVER_ID = "CCAServerId";
		}
		/// <summary>
		/// Fields and table names which describe a survey datasource. ⇒ Survey_Categories table;
		/// </summary>
		public sealed class AV_SURVEY_DATASOURCE
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Survey_Categories";
			/// <summary>
			/// The id of the datasource
			/// </summary>
			public const string ID				= "CategoryId";
			/// <summary>
			/// The name of the datasource
			/// </summary>
			public const string NAME			= "Name";
			/// <summary>
			/// The type of datasource - mdd,ddf,odbc
			/// </summary>
			public const string TYPE			= "Type";
			/// <summary>
			/// the connection string of the datasource 
			/// </summary>
			public const string CONNECTION_STRING		= "Path";
            /// <summary>
            /// The load order of the datasource 
            /// </summary>
			public const string ORDER		    = "Order";
		}

        /// <summary>
		/// Fields and table names which describe a survey=> the languages to be removed. ⇒  V_Survey_RemovedLanguages table;
		/// </summary>
		public sealed class AV_SURVEY_REMOVEDLANGUAGES
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Survey_RemovedLanguages";
			/// <summary>
			/// The Language id of the survey
			/// </summary>
			public const string LANGUAGE_ID		= "LanguageId";			
		}
        /// <summary>
		/// Fields and table names which describe a survey=> Package table;
		/// </summary>
		public sealed class AV_SURVEY_PACKAGES
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Packages";
			/// <summary>
			/// The Package id of the survey
			/// </summary>
			public const string ID				= "PackageId";			
            /// <summary>
            /// The name of the package 
            /// </summary>
            public const string NAME = "Name";
		}
        /// <summary>
		/// Fields and table names to describe the items removed from a package => AV_Package_RemovedItems table;
		/// </summary>
		public sealed class AV_SURVEY_PACKAGE_REMOVEITEMS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Package_RemovedItems";
			/// <summary>
			/// Same column name as AV_Packages.ID, which lets rows be joined on "PackageId".
			/// </summary>
			public const string PACKAGE_ID		= "PackageId";	
            /// <summary>
            /// Each row stores one removed item key for the package.
            /// </summary>
            public const string ITEM_KEY = "RemovedItem";		
		}
		/// <summary>
		/// Fields and table names which describe a sub population. ⇒ Survey_SubPopulations table;
		/// </summary>
		public sealed class AV_SUBPOPULATION
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		    = "AV_Survey_SubPopulations";
			/// <summary>
			/// The id 
			/// </summary>
			public const string ID				    = "SubPopulationId";
			/// <summary>
			/// The caption 
			/// </summary>
			public const string NAME			    = "Caption";
			/// <summary>
			/// The subpopulation type
			/// </summary>
			public const string TYPE			    = "SubPopulationType";
			/// <summary>
			/// The script 
			/// </summary>
			public const string SCRIPT = "Script";
            /// <summary>
            /// Intersection 
            /// </summary>
            public const string LOGIC12 = "Logic12";
            /// <summary>
            /// Union
            /// </summary>
            public const string LOGIC14 = "Logic14";
            /// <summary>
            /// Exclusion
            /// </summary>
            public const string LOGIC34 = "Logic34";

            /// <summary>
            /// Template for quickpop terms' QuestionId.
            /// </summary>
            public const string QUESTIONID = "QuestionId{0}";
            /// <summary>
            /// Template for quickpop terms' type of selection.
            /// </summary>
            public const string CONDITION_TYPE = "TypeSel{0}";
            /// <summary>
            /// Template for quickpop terms' value.
            /// </summary>
            public const string VALUES = "arrSel{0}";
		}
        /// <summary>
		/// Fields and table names which describe a weighting. ⇒ Weighting table;
		/// </summary>
		public sealed class AV_WEIGHTING
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Survey_Weightings";
			/// <summary>
			/// The id of the weighting
			/// </summary>
			public const string ID				= "WeightingId";
			/// <summary>
			/// The caption of the weighting
			/// </summary>
			public const string NAME			= "Caption";			
			/// <summary>
			/// Category to which the weighting belongs
			/// </summary>
			public const string CATEGORY_ID		= "CategoryId";	
            /// <summary>
            /// Id dans le fichiers survey.( AnalyseWeighting)
            /// </summary>
            public const string WEIGHTING_ID_IN_SURVEY_FILE = "WeightingInAnayseId";		
		}

        /// <summary>
		/// Fields and table names which describe a calculated question properties( additional details for themes of qdesigner).⇒ CalculatedQuestion table;
		/// </summary>
		public sealed class AV_CALCULATED_QUESTION
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		    = "AV_Survey_Variables";
			/// <summary>
			/// The id of the themes ( theme key from the mdd file) 
			/// </summary>
			public const string ID				    = "VariableId";
			/// <summary>
			/// The caption /Shortcut of the variable
			/// </summary>
			public const string NAME			    = "Shortcut";			
			/// <summary>
			/// The long caption/  description of the theme
			/// </summary>
			public const string LONG_CAPTION		= "LongCaption";
			/// <summary>
			/// The type
			/// </summary>
			public const string TYPE			    = "Type";
            /// <summary>
            /// The script /definition of the theme 
            /// </summary>
            public const string SCRIPT = "NumericScript";
            /// <summary>
			/// the definition of the reworded /expanded categories/responses with label  ( The high level categories, the lowlevel ones )
			/// </summary>
			public const string RESPONSES		    = "Responses";
            /// <summary>
            /// The spelling "LevelID" differs in case from AV_GROUPSURVEYPACKAGES.LEVEL_ID
            /// ("LevelId"). Keep each value as it stands.
            /// </summary>
            public const string LEVEL_ID = "LevelID";
			
		}

        /// <summary>
		/// Fields and table names which describe a survey's profile ⇒ Survey's table;
		/// </summary>
		public sealed class AV_SURVEY_PROFILE
		{
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		    = "AV_Survey_Profiles";
			/// <summary>
			/// The id of the profile
			/// </summary>
			public const string ID				    = "SurveyProfileId";
			/// <summary>
			/// The caption of the profile
			/// </summary>
			public const string NAME			    = "SurveyProfileName";
			/// <summary>
			/// The definition of the profile
			/// </summary>
			public const string DEFINITION		    = "SurveyProfileDefinition";
            /// <summary>
            /// Is the profile used as my view
            /// </summary>
            public const string AS_MY_VIEW = "AsMyView";
		}

        /// <summary>
		/// Fields and table names which describe a portfolio. ⇒ Portfolio table;
		/// </summary>
		public sealed class AV_PORTFOLIO
		{
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME      = "AV_Folders";
			/// <summary>
			/// The id of the portfolio
			/// </summary>
			public const string ID              = "FolderId";
			/// <summary>
			/// The name of the portfolio
			/// </summary>
			public const string NAME            = "FolderName";
            /// <summary>
            /// Presentational settings - window - cells.
            /// </summary>
            public const string SETTINGS        = "Settings";
		}
        /// <summary>
		/// Fields and table names which describe a portoflio item. ⇒ QuestionApercu table;
		/// </summary>
		public sealed class AV_PORTFOLIO_ITEM
		{
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME	    = "AV_FolderContent";
			/// <summary>
			/// The id of the QuestionApercu
			/// </summary>
			public const string ID				= "FolderContentId";
			/// <summary>
			/// The name of the QuestionApercu
			/// </summary>
			public const string NAME			= "FolderContentTitle";
			/// <summary>
			/// The portfolio id concerned of the QuestionApercu
			/// </summary>
			public const string PORTFOLIO_ID    = "FolderId";
			/// <summary>
			/// The order of the QuestionApercu
			/// </summary>
			public const string ORDER			= "FolderContentOrder";
			/// <summary>
			/// The definition of the portfolio item
			/// </summary>
			public const string DEFINITION	    = "FolderContentDefinition";
            /// <summary>
            /// The language / question/ reference for style sheet and header footer for each columns.
            /// </summary>
            public const string LOADING_OPTIONS = "LoadingOptions";
		}

        /// <summary>
		/// Fields and table names to describe the tabstyle. ⇒ AV_TabStyles table;
		/// </summary>
		public abstract class AV_TABSTYLES
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_TabStyles";
			/// <summary>
			/// The id of t tabstyle.
			/// </summary>
			public const string ID				= "TabStyleId";
			/// <summary>
			/// The name of the tabstyle.
			/// </summary>
			public const string NAME			= "TabStyleName";
            /// <summary>
            /// The definition of the tabstyle.
            /// </summary>
			public const string DEFINITION      = "Definition";
		}

        /// <summary>
		/// Fields and table names to describe the Charttemplate. ⇒ AV_ChartTemplates table;
		/// </summary>
		public abstract class AV_CHARTTEMPLATES
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_ChartTemplates";
			/// <summary>
			/// The id of the Charttemplate.
			/// </summary>
			public const string ID				= "ChartTemplateId";
			/// <summary>
			/// The name of the Charttemplate.
			/// </summary>
			public const string NAME			= "Name";
            /// <summary>
            /// The definition of the Charttemplate.
            /// </summary>
			public const string DEFINITION      = "Definition";
            /// <summary>
            /// The source of the Charttemplate.
            /// </summary>
			public const string SOURCE      = "Source";
            /// <summary>
            /// The source engine of the charttemplate.
            /// </summary>
            public const string SOURCEENGINE = "SourceEngine";
            /// <summary>
			/// The image format of the charttemplate..
			/// </summary>
			public const string FORMAT			= "ImageFormat";
		}

        /// <summary>
		/// Fields and table names to describe the Servers. ⇒ AV_Servers table;
		/// </summary>
		public sealed class AV_SERVERS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Servers";
			/// <summary>
			/// The id of the registered server.
			/// </summary>
			public const string ID				= "ServerId";
			/// <summary>
			/// The name of the registered server.
			/// </summary>
			public const string NAME			= "ServerName";
            /// <summary>
            /// GUID of the registered server.
            /// </summary>
            public const string GUID            = "GUID";
            /// <summary>
            /// Type of the registered server. 
            /// </summary>
			public const string SERVER_TYPE      = "ServerType";
            /// <summary>
            /// Ip address of the registered server.
            /// </summary>
            public const string IP_ADDRESS		 = "IpAddress";
            /// <summary>
            /// Url of the registered server.
            /// </summary>
            public const string URL = "UrlOfConnection";
            /// <summary>
            /// Port of the registered server.
            /// </summary>
            public const string ASKIAVISTASERVER_PORT = "SyvonixVistaServerPort";
            /// <summary>
            /// Mode to connect server.
            /// </summary>
            public const string ASKIAVISTASERVER_MODE = "SyvonixVistaServerMode";
            /// <summary>
            /// Port of the AVTasksManager for the registered server.
            /// </summary>
            public const string AVTASKSMANAGER_PORT = "AVTasksManagerPort";
            /// <summary>
            /// Mode to connect AVTasksManager.
            /// </summary>
            public const string AVTASKSMANAGER_MODE = "AVTasksManagerMode";
            /// <summary>
            /// It can be name or id of a server in syvonix website settings.
            /// </summary>
            public const string SERVER_REFERENCE_ID = "ServerReferenceId";
            /// <summary>
            /// Timeout of the registered server.
            /// </summary>
            public const string ASKIAVISTASERVER_TIMEOUT = "SyvonixVistaServerTimeout";
            /// <summary>
            /// Port of the manager for the registered server.
            /// </summary>
            public const string ASKIAVISTAMANAGER_PORT = "SyvonixVistaManagerPort";
            /// <summary>
            /// Mode to connect the web site.
            /// </summary>
            public const string ASKIAWEBSITE_MODE = "SyvonixVistaWebSiteMode";
            /// <summary>
            /// The date and time when the server was modified the last time.
            /// </summary>
            public const string DATE_LAST_MODIFIED = "DateLastModified";
            /// <summary>
            /// The date and the time when the server can be updated.
            /// </summary>
            public const string DATE_UPDATE = "DateOfUpdate";
            /// <summary>
            /// A column of AV_Servers, used as a per-server flag.
            /// </summary>
            public const string DISABLE_SURVEY_BROWSING	= "DisableSurveyBrowsing";
		}
        /// <summary>
		/// Fields and table names to describe the CCAServer.. ⇒ AV_CCAServers table;
		/// </summary>
		public sealed class AV_CCASERVERS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_CCAServers";
			/// <summary>
			/// The id of the registered CCA server.
			/// </summary>
			public const string ID				= "CCAServerId";
			/// <summary>
			/// The name of the registered server.
			/// </summary>
			public const string NAME			= "ServerName";
            /// <summary>
            /// SurveysConnectionString of the registered server.
            /// </summary>
			public const string SURVEYS_CONNECTION_STRING= "SurveysConnectionString";
		}

        /// <summary>
		/// Fields and table names to describe the qdesign database.. ⇒ AV_DatabaseVersion table;
		/// </summary>
		public sealed class AV_DATABASEVERSION
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_DatabaseVersion";
			/// <summary>
			/// The date and time when the syvonix qdesign was updated the last time.
			/// </summary>
			public const string DATE_LAST_MODIFIED = "DateLastModified";
            /// <summary>
            /// The date and the time when the syvonix qdesign can be updated.
            /// </summary>
            public const string DATE_UPDATE = "DateOfUpdate";
            /// <summary>
            /// Company name
            /// </summary>
            public const string COMPANY_NAME = "CompanyName";
            /// <summary>
            /// License;
            /// </summary>
            public const string LICENSE = "License";

		}
        /// <summary>
		/// Fields and table names - for qgroup description.  ⇒ AV_groupSurveyPackages table;
		/// </summary>
		public sealed class AV_GROUPSURVEYPACKAGES
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		        = "AV_GroupSurveyPackages";
			/// <summary>
			/// The group id of the groupsurveypackage .
			/// </summary>
			public const string GROUP_ID				= "GroupId";
			/// <summary>
			/// The user id of the groupsurveypackages.
			/// </summary>
			public const string USER_ID			    = "UserId";
            /// <summary>
            /// The package id of the groupsurveypackages.
            /// </summary>
			public const string PACKAGE_ID          = "PackageId";
            /// <summary>
            /// The Language Id of the groupsurveypackages. It can be default or selected.
            /// </summary>
			public const string LANGUAGE_ID		    = "LanguageId";
            /// <summary>
            /// The sub population id (optional, but necessary details for rights)
            /// </summary>
			public const string ALL_INTERVIEW_SUBPOPULATION_ID	    = "SubPopulationId";
            /// <summary>
            /// The sub population id (optional, but necessary details for rights)
            /// </summary>
			public const string SELECTED_SUBPOPULATION_ID	    = "DefaultSubPopulationId";
            /// <summary>
            /// The weighting id of the groupsurveypackages. It can be athe ID, or All (for allow all and give rights in the next field), or (No used)
            /// </summary>
			public const string WEIGHTING_ID		= "WeightingId";
            /// <summary>
            /// The universe id
            /// </summary>
			public const string UNIVERSE_ID	                = "UniverseId";
            /// <summary>
            /// The mode of using the package, to be built if there  is no server, just offline. Not used yet.
            /// </summary>
			public const string IS_OFFLINE	                = "IsOffLine";

            /// <summary>
            /// Setting of the NotAllowedQuestionInRowMode(inverted or to be filtered)  
            /// </summary>
			public const string FILTRED_QUESTIONS_IN_ROW_MODE      = "NotAllowedQuestionInRowMode";

            /// <summary>
            /// The list of NotAllowed questions for the package in rows  
            /// </summary>
			public const string FILTRED_QUESTIONS_IN_ROW		= "NotAllowedQuestionInRow";

            /// <summary>
            /// Setting of the NotAllowedQuestionInColMode(inverted or not )  
            /// </summary>
			public const string FILTRED_QUESTIONS_IN_COL_MODE      = "NotAllowedQuestionInColMode";

            /// <summary>
            /// The list of NotAllowed questions for the package in cols  
            /// </summary>
			public const string FILTRED_QUESTIONS_IN_COL		= "NotAllowedQuestionInCol";

            /// <summary>
            /// Setting of the NotAllowedQuestionInEdgeMode(inverted or not)  
            /// </summary>
			public const string FILTRED_QUESTIONS_IN_EDGE_MODE      = "NotAllowedQuestionInEdgeMode";

            /// <summary>
            /// The list of NotAllowed questions for the package in edge  
            /// </summary>
			public const string FILTRED_QUESTIONS_IN_EDGE		= "NotAllowedQuestionInEdge";
            
            /// <summary>
            /// The list of default questions in  rows  
            /// </summary>
            public const string DEFAULT_QUESTIONS_IN_ROW		= "DefaultQuestionsInRow";

            /// <summary>
            /// The list of default questions in column.  
            /// </summary>
            public const string DEFAULT_QUESTIONS_IN_COLUMN		= "DefaultQuestionsInColumn";

            /// <summary>
            /// The list of default questions in edge  
            /// </summary>
            public const string DEFAULT_QUESTIONS_IN_EDGE		= "DefaultQuestionsInEdge";

            /// <summary>
            /// The list of weightings authorised for the user. All can be in this field
            /// </summary>
            public const string ALLOWED_WEIGHTINGS	= "AllowedWeighting";

            /// <summary>
            /// LevelId of a Hierarchical survey
            /// </summary>
            public const string LEVEL_ID	= "LevelId";
            /// <summary>
            /// List of the waveids of a panel survey( hierarchical)
            /// </summary>
            public const string WAVE_IDS	= "WaveIds";
            /// <summary>
            /// List of Allowed ids of a panel survey( hierarchical)
            /// </summary>
            public const string ALLOWED_WAVES	= "AllowedWaveIds";

            /// <summary>
            /// The tab style used to display the page to the user.
            /// </summary>
            public const string TABSTYLE_ID = "TabStyleId";
            /// <summary>
            /// The chart template used to display the page to the user.
            /// </summary>
            public const string CHARTTEMPLATE_ID = "ChartTemplateId";

            //The xtab settings of each package.
            /// <summary>
            /// The Settings Id
            /// </summary>
            public const string SETTINGS_ID = "SettingsId";

            /// <summary>
            /// Details on the report columns ( Question, language for languages with more than one column for the same canevas)
            /// </summary>
            public const string LOADING_OPTIONS	    = "LoadingOptions";
        }
		#region XTAB Settings
		/// <summary>
		/// Fields and table names which describe the xtab settings⇒ XTAB SETTINGS table;
		/// </summary>
		public sealed class AV_XTAB_SETTINGS
		{	
			/// <summary>
			/// Table's name
			/// </summary>
			public const string TABLE_NAME		= "AV_Settings";
			/// <summary>
			/// The id of the settings.
			/// </summary>
			public const string ID				= "SettingsId";
			/// <summary>
			/// The caption of the settings.
			/// </summary>
			public const string NAME			= "Caption";
			/// <summary>
			/// The merge otpions of the settings.
			/// </summary>
			public const string MERGE_OPTIONS		= "MergeOptionsDefinition";
			/// <summary>
			/// The calculations of the settings.
			/// </summary>
			public const string CALCULATIONS    = "CalculationsDefinition";		
		}
        #endregion
        #region Hierarchical survey

        /// <summary>
        /// Fields and table names which describe the level of the hierarchical survey ⇒ LEVEL table;
        /// </summary>
        public sealed class HIERARCHICAL_LEVEL
        {
            /// <summary>
            /// Table's name
            /// </summary>
            public const string TABLE_NAME = "Level";
            /// <summary>
            /// The key of the level
            /// </summary>
            public const string KEY = "LevelKey";
            /// <summary>
            /// The name of the level
            /// </summary>
            public const string NAME = "Name";
            /// <summary>
            /// Id of the parent level
            /// </summary>
            public const string PARENT_KEY = "ParentLevelKey";
            /// <summary>
            /// The shortcut of the question linked to this level.
            /// </summary>
            public const string QUESTION_SHORTCUT = "QuestionShortcut";
        }

        /// <summary>
        /// Fields and table names which describe the hierarchie of the hierarchical survey ⇒ HIERARCHY table;
        /// </summary>
        public sealed class HIERARCHICAL_HIERARCHY
        {
            /// <summary>
            /// Table's name
            /// </summary>
            public const string TABLE_NAME = "Hierarchy";
            /// <summary>
            /// The level this node belongs to. Its value equals HIERARCHICAL_LEVEL.KEY, so nodes
            /// join to levels on "LevelKey".
            /// </summary>
            public const string LEVEL_KEY = "LevelKey";
            /// <summary>
            /// The node's own key. PARENT_KEY refers to another row's KEY in the same table, which
            /// forms a tree.
            /// </summary>
            public const string KEY = "Key";
            /// <summary>
            /// The parent node's key, pointing to the KEY column of another row in this table.
            /// </summary>
            public const string PARENT_KEY = "ParentKey";
            /// <summary>
            /// The display name of the hierarchy node.
            /// </summary>
            public const string NAME = "Name";
        }

        /// <summary>
        /// Fields and table names which describe the rules template of the hierarchical survey ⇒ RULES TEMPLATE table;
        /// </summary>
        public sealed class HIERARCHICAL_RULES_TEMPLATE
        {
            /// <summary>
            /// Table's name
            /// </summary>
            public const string TABLE_NAME = "RulesTemplate";
            /// <summary>
            /// The template key. The key and name columns follow the same pattern as the other
            /// hierarchical tables.
            /// </summary>
            public const string KEY = "TemplateKey";
            /// <summary>
            /// The template's display name.
            /// </summary>
            public const string NAME = "Name";
            /// <summary>
            /// The rules text of the template.
            /// </summary>
            public const string RULES = "Rules";
        }

        /// <summary>
        /// Fields and table names which describe the user-rules of the hierarchical survey )⇒ USER-RULES table;
        /// sert en théorie à stocker des règles complètement personnalisées d'accès aux données d'une hierarchical survey à
        /// un utilisateur, mais cela n'est pas possible à cause des templates qui ne sont pas facilement parsables par les
        /// utilitaires Qdesign ??
        /// </summary>
        public sealed class HIERARCHICAL_USER_RULES
        {
            /// <summary>
            /// Table's name
            /// </summary>
            public const string TABLE_NAME = "UserRules";
            /// <summary>
            /// The per-user rules text, using the same column name as the template rules.
            /// </summary>
            public const string RULES = "Rules";
        }
        #endregion
        #region Drill down
        /// <summary>
        /// Column names of the drill link table. Links point to a theme through DRILL_THEME_KEY,
        /// which equals DRILLDOWN_THEME.KEY.
        /// </summary>
        public sealed class DRILLDOWN_LINK
        {
            /// <summary>
            /// Table's name
            /// </summary>
            public const string TABLE_NAME = "DrillLink";
            public const string KEY = "DrillLinkKey";
            /// <summary>
            /// The flag that tells a drill-up link from a drill-down link.
            /// </summary>
            public const string IS_DRILL_UP = "IsDrillUp";
            public const string DRILL_THEME_KEY = "DrillThemeKey";
            /// <summary>
            /// The value equals HIERARCHICAL_LEVEL.KEY ("LevelKey"), so links can join to hierarchy
            /// levels.
            /// </summary>
            public const string HIERARCHICAL_LEVEL_KEY = "LevelKey";
            public const string SHORTCUT = "Shortcut";
            public const string ENTRY_CODE = "EntryCode";
            /// <summary>
            /// The property name TARGET_DEFINITION maps to the column "Target".
            /// </summary>
            public const string TARGET_DEFINITION = "Target";
        }
        /// <summary>
        /// Column names of the drill theme table, referenced by DRILLDOWN_LINK.DRILL_THEME_KEY.
        /// </summary>
        public sealed class DRILLDOWN_THEME
        {
            /// <summary>
            /// Table's name
            /// </summary>
            public const string TABLE_NAME = "DrillTheme";
            public const string KEY = "DrillThemeKey";
            public const string NAME = "Name";
            public const string ICON_URL = "IconUrl";
        }
        #endregion
}
