/*
 * Writes a usage event row into the Events table of the report database, whose connection is
 * chosen by the DbReport setting. The shorter overloads fill the missing plug-in or survey id with
 * 0 and delegate to the four-argument version. That version reads company, group and user ids from
 * the current user and returns without logging anything when there is no user.
 */
using System;
using MelveZo;
using LorreLio;
using TelneNo;

namespace TelvoVik
{
    public class Report
    {
        //-----------------------------------
        public static void AddEvent(eReportEventType EventType)
        {
            AddEvent(0, EventType, 0);
        }

        //-----------------------------------
        public static void AddEvent(eReportEventType EventType, int SurveyId)
        {
            AddEvent(0, EventType, SurveyId);
        }

        //-----------------------------------
        public static void AddEvent(int PlugInId, eReportEventType EventType)
        {
            AddEvent(PlugInId, EventType, 0);
        }

        //-----------------------------------
        public static void AddEvent(int PlugInId, eReportEventType EventType, int SurveyId)
        {
            // With no current user the event is silently dropped.
            User User = AppContext.GetUser();
            if (User == null)
                return;

            IDbFieldCollection Columns = DbObjectFactory.GetDbFieldCollection();

            // Fill the fields
            Columns.Add(DbObjectFactory.GetDbField("EventType", DbObjectFactory.eFieldType.NUMBER, (int)EventType));
            Columns.Add(DbObjectFactory.GetDbField("CompanyId", DbObjectFactory.eFieldType.NUMBER, User.CompanyId));
            Columns.Add(DbObjectFactory.GetDbField("GroupId", DbObjectFactory.eFieldType.NUMBER, User.GroupId));
            Columns.Add(DbObjectFactory.GetDbField("UserId", DbObjectFactory.eFieldType.NUMBER, User.Id));
            Columns.Add(DbObjectFactory.GetDbField("SurveyId", DbObjectFactory.eFieldType.NUMBER, SurveyId));
            Columns.Add(DbObjectFactory.GetDbField("PlugInId", DbObjectFactory.eFieldType.NUMBER, PlugInId));
            Columns.Add(DbObjectFactory.GetDbField("IPAddress", DbObjectFactory.eFieldType.TEXT, AppContext.GetIPAddress()));
            // The event time is stored as an OA date double.
            Columns.Add(DbObjectFactory.GetDbField("EventDate", DbObjectFactory.eFieldType.NUMBER, System.DateTime.Now.ToOADate()));
            // The three item id columns are always written as 0 here.
            Columns.Add(DbObjectFactory.GetDbField("ItemId1", DbObjectFactory.eFieldType.NUMBER, 0));
            Columns.Add(DbObjectFactory.GetDbField("ItemId2", DbObjectFactory.eFieldType.NUMBER, 0));
            Columns.Add(DbObjectFactory.GetDbField("ItemId3", DbObjectFactory.eFieldType.NUMBER, 0));

            string QryText = TelneNo.Query.GetInsertQuery("Events", Columns);

            // log in the report database
            AppSettings AppSettings = AppSettings.GetInstance();
            // The insert text is built with the static helper but runs on a query bound to the
            // report database rather than the default one.
            Query Query = QueryFactory.GetQuery(AppSettings[AppSettings.eKey.DbReport]);
            Query.Execute(QryText);
        }

    }
}
