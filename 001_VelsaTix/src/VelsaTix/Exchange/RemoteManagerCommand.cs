/*
 * String constants used as command names and parameter keys in remote socket messages, in one
 * class for the manager service and one for the tasks service. They travel as a SocketMessage's
 * Message text and HashList keys, so both ends must use identical strings. Some values repeat
 * across the two classes, so comparing against one class also matches the other.
 */
using System.Net.Sockets;

using VelsaTix.Core;
using VelsaTix.Security.Cryptography;


namespace VelsaTix.Exchange
{
    /// <summary>
    /// This class contains all remote commands
    /// </summary>
    public sealed class RemoteManagerCommand
    {
        public const string START_CALCULATION_ENGINE = "StartAVS";
        public const string STOP_CALCULATION_ENGINE = "StopAVS";
        public const string RESTART_CALCULATION_ENGINE = "RestartAVS";

        public const string START_TASKS_MANAGER = "StartAVTasks";
        public const string STOP_TASKS_MANAGER = "StopAVTasks";
        public const string RESTART_TASKS_MANAGER = "RestartAVTasks";

        public const string RESTART_SESSION_MANAGER = "RestartSessionManager";

        /// <summary>
        /// The same text exists in RemoteTasksCommand. Which service receives it depends on the
        /// eRemoteService given to RemoteFactory, not on the string.
        /// </summary>
        public const string RELOAD_SETTINGS = "ReloadSettings";
        public const string CHECK_LICENCES = "CheckLicences";
        public const string REMOVE_SESSION = "RemoveSession";

        public const string DOWNLOAD_MANIFEST = "DwndManifest";

        public const string GET_SERVER_STATE = "GetServerState";

        public const string GET_DIRECTORY_CONTENT = "GetDirContent";
        public const string IS_FILE_EXIST = "IsFileExist";
        public const string IS_DIRECTORY_EXIST = "IsDirectoryExist";

        /// <summary>
        /// Equal to RemoteTasksCommand.GENERATE_SURVEY_STRUCTURE, so RemoteCall's filtering of
        /// uninstalled mirrors applies whichever class the caller used.
        /// </summary>
        public const string GENERATE_SURVEY_STRUCTURE = "GenerateSurveyStructure";

        public const string PARAM_DIRECTORY_PATH = "DirPath";
        public const string PARAM_FILE_PATH = "FilePath";

        public const string PARAM_FILE_TYPE_WELDETRA = "weldeTra";
        public const string PARAM_FILE_TYPE_DIMENSION = "dimensionSurvey";
        public const string PARAM_FILE_TYPE_IMAGES = "images";
        
        public const string GET_MEMORY_USAGE = "getMemUsage";
        public const string GET_PEAK_MEMORY_USAGE = "getPeakMemUsage";

        public const string PARAM_MEM_USAGE_OF_AVS = "AVS";
        public const string PARAM_MEM_USAGE_OF_AVT = "AVT";
        public const string PARAM_MEM_USAGE_OF_AVM = "AVM";

        public const string GET_SUB_POPULATION_LIST_FROM_SURVEY = "GetSubPopListFromSurvey";
        /// <summary>
        /// The survey id key differs between the classes, sryId here and suvyId for tasks, so a
        /// parameter must be read with the key of the class that wrote it.
        /// </summary>
        public const string PARAM_SURVEY_ID = "sryId";

        public const string GET_SUB_POPULATION_DEFINITION_FROM_SURVEY = "GetSubPopDefFromSurvey";
        public const string PARAM_SUB_POP_ID = "spId";

        public const string GET_WEIGHTING_LIST_FROM_SURVEY = "GetWeightingListFromSurvey";
    }

    /// <summary>
    /// This class contains all remote commands related to AVTasks
    /// </summary>
    public sealed class RemoteTasksCommand
    {
        /// <summary>
        /// RemoteCall.Call sends this command to the current server only and skips mirroring.
        /// </summary>
        public const string START_EMAILING = "StartEmailing";

        public const string START_TASK = "StartTask";

        public const string RELOAD_SETTINGS = "ReloadSettings";

        public const string GENERATE_SURVEY_STRUCTURE = "GenerateSurveyStructure";

        public const string PARAM_SURVEY_ID = "suvyId";

        public const string PARAM_SESSION_ID = "sessId";

        public const string PARAM_MAILING_INFOS = "emailing";

        public const string PARAM_TASK_ID = "taskId";
    }
}
