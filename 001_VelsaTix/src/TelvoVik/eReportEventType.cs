/*
 * Report event kinds; Disconnection is -1, the negative of Connection's 1.
 */
namespace TelvoVik
{
    public enum eReportEventType
    {
        Connection = 1, 
        Disconnection = -1, 
        OpenSurvey = 2, 
        DoTables = 3
    }
}
