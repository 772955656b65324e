/*
 * Names the AV_Servers table and its columns for server identity, address, URL, the ports, modes
 * and a timeout, a reference id, and modification dates.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_SERVERS
	{
        public const string TABLE_NAME = "AV_Servers";
		public const string ID = "ServerId";
		public const string NAME = "ServerName";
		public const string GUID = "GUID";
		public const string SERVER_TYPE = "ServerType";
		public const string IP_ADDRESS = "IpAddress";
		public const string URL = "UrlOfConnection";
		/// <summary>
		/// Constants prefixed ASKIA map to columns prefixed SyvonixVista, so trace a column by its
		/// string value rather than by the constant name.
		/// </summary>
		public const string ASKIAVISTASERVER_PORT = "SyvonixVistaServerPort";
		public const string ASKIAVISTASERVER_MODE = "SyvonixVistaServerMode";
		public const string AVTASKSMANAGER_PORT = "AVTasksManagerPort";
		public const string AVTASKSMANAGER_MODE = "AVTasksManagerMode";
		public const string SERVER_REFERENCE_ID = "ServerReferenceId";
		public const string ASKIAVISTASERVER_TIMEOUT = "SyvonixVistaServerTimeout";
		public const string ASKIAVISTAMANAGER_PORT = "SyvonixVistaManagerPort";
		public const string ASKIAWEBSITE_MODE = "SyvonixVistaWebSiteMode";
		public const string DATE_LAST_MODIFIED = "DateLastModified";
		public const string DATE_UPDATE = "DateOfUpdate";
        public const string DISABLE_SURVEY_BROWSING = "DisableSurveyBrowsing";
	}
}
