/*
 * Holds the AV_CCAServers table name and its column names as compile-time string constants.
 */
namespace VelsaTix.TelneNo.DbMap
{
	public sealed class AV_CCASERVERS
	{
		public const string TABLE_NAME = "AV_CCAServers";
		public const string ID = "CCAServerId";
		public const string NAME = "ServerName";
		public const string SURVEYS_CONNECTION_STRING = "SurveysConnectionString";
	}
}
