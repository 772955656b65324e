/*
 * Builds and manages survey objects: a static factory hands out survey records, collections, data
 * sources, languages, state snapshots, inverters and cross-context equivalence maps, all as
 * private nested classes behind the Talra interfaces. Survey rows are read and written through
 * Query and DbObjectComposite. Loading, reloading, unloading and inversion go to an
 * ISyvonixVistaCtrl taken from the context or from SyvonixVistaCtrlFactory. A survey may be
 * created with its data sources deferred, and they are then fetched on first need; a new survey
 * buffers data sources in memory until Save gives it an Id. Inversion runs as a polling loop that
 * reports progress, success and errors through events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using Converter = MelveZo.Converter;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Survey
{
    public static class SurveyFactory
    {
        public const int DontOpenSurvey = -1;
        public const int OpenLatestSurvey = 0;

        public const string XmlAttAbbreviation = "abb";

        /// <summary>
        /// Gets the inverter attached to the context
        /// </summary>
        public static TalraRelInverter GetInverter(IContext context, eInversionType inversionType)
        {
            // Each call builds a new inverter bound to the given context, so progress, error code
            // and last exception are tracked per instance and start from a reset state.
            return new SurveyInverter(context, inversionType);
        }

        /// <summary>
        /// Uses the controller for global usage and returns false when none is available. True only
        /// when the atomic reload returns 0; any other return code counts as failure.
        /// </summary>
        public static bool ReloadAllSurveys(IContext context)
        {
            ISyvonixVistaCtrl ctrl = SyvonixVistaCtrlFactory.GetForGlobalUsage(context);
            if (ctrl == null) return false;
            return ctrl.ReloadAllSurveysAtomic() == 0;
        }

        /// <summary>
        /// Counts surveys whose deleted flag is 0; Survey.Save compares this count against the
        /// license limit. Returns 0 when the reader cannot be created or yields no row.
        /// </summary>
        public static int GetSurveyCount()
        {
            Query q = QueryFactory.GetQuery();
            string sql = "Select Count(" + Schemas.Table.Surveys.Id + ") As CountOfSurveys FROM " +
                         Schemas.Table.Surveys.TableName + " WHERE " + Schemas.Table.Surveys.IsDeleted + "=0";

            IDataReader reader = q.GetReader(sql);
            if (reader == null) return 0;

            int countOfSurveys = 0;
            if (reader.Read())
            {
                // The count is read as text and converted, so the result does not depend on the
                // integer type the provider returns for COUNT.
                countOfSurveys = Converter.ToInt(reader["CountOfSurveys"].ToString());
            }
            reader.Close();

            return countOfSurveys;
        }

        public static TalraRelState GetSurveyState(IContext context)
        {
            return new SurveyState(context);
        }

        /// <summary>
        /// Returns an unsaved survey with Id 0 and an empty in-memory data-source list; Save
        /// assigns the Id.
        /// </summary>
        public static TalraRel GetSurvey(IContext context)
        {
            return new Survey(context);
        }

        /// <summary>
        /// Loads the survey row by id and reads its data sources right away, because fastLoad is
        /// false.
        /// </summary>
        public static TalraRel GetSurvey(IContext context, int surveyId)
        {
            return new Survey(context, surveyId, false);
        }

        public static TalraRel GetSurvey(IContext context, DbObjectComposite dbObject)
        {
            return new Survey(context, dbObject, false);
        }

        /// <summary>
        /// With fastLoad true the data sources are not read until DataSource, Save, AddDataSource
        /// or SetDataSourcesOrder needs them; the collections use this to avoid one extra query per
        /// survey.
        /// </summary>
        public static TalraRel GetSurvey(IContext context, DbObjectComposite dbObject, bool fastLoad)
        {
            return new Survey(context, dbObject, fastLoad);
        }

        /// <summary>
        /// Searches only the surveys the context user can see, as built by the loading
        /// SurveyCollection constructor. The match is an exact, case-sensitive comparison, and the
        /// first match in name order wins. Returns null for a null context or user, or when nothing
        /// matches.
        /// </summary>
        public static TalraRel GetSurveyByName(IContext context, string name)
        {
            if (context == null || context.User == null) return null;

            TalraRelCollection collection = GetCollection(context);
            foreach (TalraRel t in collection)
            {
                if (t.Name == name)
                    return t;
            }

            return null;
        }


        /// <summary>
        /// When load is false the collection starts empty and no query runs; otherwise it holds the
        /// surveys visible to the context user.
        /// </summary>
        public static TalraRelCollection GetCollection(IContext context, bool load = true)
        {
            return new SurveyCollection(context, load);
        }

        /// <summary>
        /// Holds the non-deleted surveys that have a group-level package row (UserId 0) for the
        /// given group, each listed once and sorted by name.
        /// </summary>
        public static TalraRelCollection GetCollection(IContext context, VelsaTix.User.IGroup myGroup)
        {
            return new SurveyCollection(context, myGroup);
        }

        /// <summary>
        /// Non-deleted surveys assigned to the given server, ordered by name and fast-loaded.
        /// </summary>
        public static TalraRelCollection GetCollectionFromServer(IContext context, int serverId)
        {
            string sql = string.Format("SELECT * FROM AV_Surveys WHERE ServerId={0} and isDeleted=0 ORDER BY name", serverId);
            return new SurveyCollection(context, sql);
        }
        
        public static IBasicList<TalraRelDataSource> GetSurveyDataSources(int surveyId)
        {
            return new SurveyDataSourceCollection(surveyId);
        }

        public static TalraRelsEquivalenceMap GetEquivalenceMap(IContext source, IContext target)
        {
            return new SurveyEquivalenceMap(source, target);
        }
        
        /// <summary>
        /// A fresh instance on each call, with id -9999 and Visible true; it is not taken from any
        /// survey's language list.
        /// </summary>
        public static TalraRelLanguage GetDefaultLanguage()
        {
            return new SurveyLanguage(-9999, "Default", "DEF");
        }

        /// <summary>
        /// The list is read from the context's controller during construction; on failure it is
        /// empty and LastException is set.
        /// </summary>
        public static TalraRelLanguageCollection GetLanguages(IContext context)
        {
            return new SurveyLanguageCollection(context);
        }

        /// <summary>
        /// Callback signatures for the inverter events; each passes the inverter itself, so a
        /// handler can read PercentageDone, ErrorCode or LastException from it.
        /// </summary>
        public delegate void ProgressChanged(TalraRelInverter sender, int percentageDone);

        public delegate void Reloading(TalraRelInverter sender);

        public delegate void Success(TalraRelInverter sender);

        public delegate void Error(TalraRelInverter sender, int errorCode);

        public delegate void Done(TalraRelInverter sender);

        #region Inner Classes

        /// <summary>
        /// Runs an inversion of the context's survey on its controller and tracks it by the id the
        /// controller returns. InitializeInversion checks preconditions. StartInversion asks the
        /// controller to begin and then polls once a second. The Trigger methods update the public
        /// state, raise events and set IsRunning, and IsRunning is what ends the polling loop.
        /// </summary>
        private class SurveyInverter : TalraRelInverter
        {
            private readonly IContext _context;
            /// <summary>
            /// Set by StartInversion from the controller's reply; Refresh queries progress with it,
            /// so a Refresh before any start asks about id 0.
            /// </summary>
            private int _inversionId;

            public SurveyInverter(IContext context, eInversionType inversionType)
            {
                _context = context;
                InversionType = inversionType;
            }

            /// <summary>
            /// Holds the most recent failure recorded by TriggerError, including precondition
            /// failures. Neither success nor ResetState clears it.
            /// </summary>
            public Exception LastException { get; private set; }
     
            TalraRel TalraRelInverter.Survey
            {
                get { return _context.Survey; }
            }

            /// <summary>
            /// Each event starts with an empty handler, so the Trigger methods can raise it without
            /// checking for subscribers.
            /// </summary>
            public event ProgressChanged OnProgressChanged = delegate { };
            public event Reloading OnReloading = delegate { };
            public event Success OnSuccess = delegate { };
            public event Error OnError = delegate { };
            public event Done OnDone = delegate { };

            public int ErrorCode { get; private set; }
            public int PercentageDone { get; private set; }
            public bool IsRunning { get; private set; }
            public bool HasFailed { get; private set; }
            public eInversionType InversionType { get; private set; }

            /// <summary>
            /// Polls the controller once and maps its result: a negative value is an error code,
            /// 101 means finished, and anything else is a progress percentage. Example: results 35,
            /// 35, 100, 101 give one progress event at 35, a reloading event plus a progress event
            /// at 100, then success and done.
            /// </summary>
            public void Refresh()
            {
                if (_context == null || _context.SyvonixVistaCtrl == null) return;

                int result = _context.SyvonixVistaCtrl.GetInversionDone(_inversionId);
                
                if (result < 0)
                {
                    TriggerError(result);
                }
                else if (result == 101)
                {
                    TriggerSuccess();
                }
                else
                {
                    // A result of exactly 100 raises OnReloading before the progress event, and
                    // raises it again on every poll that still returns 100.
                    if (result == 100)
                    {
                        OnReloading(this);
                    }
                    TriggerProgression(result);
                }
                
            }

            /// <summary>
            /// Blocks the caller for the whole polling loop, at least one second per poll. Returns
            /// false when initialization fails or when the run ended through TriggerError.
            /// </summary>
            public bool StartSynch()
            {
                if (!InitializeInversion()) return false;
                StartInversion();

                return HasFailed == false;
            }

            /// <summary>
            /// Returns once the worker thread is started, so true only means the preconditions
            /// passed. The outcome arrives through OnSuccess or OnError, then OnDone, all raised on
            /// that worker thread.
            /// </summary>
            public bool StartAsynch()
            {
                if (!InitializeInversion()) return false;

                var threadDelegate = new ThreadStart(StartInversion);
                var thread = new Thread(threadDelegate);
                thread.Start();

                return true;
            }


            private void StartInversion()
            {
                // Resets again so a reused inverter starts from zero progress and no failure,
                // whichever start method called it.
                ResetState();

                // This check returns without raising any event; InitializeInversion has already
                // reported a missing context, survey or controller before this point.
                if (_context == null || _context.SyvonixVistaCtrl == null) return;
                
                _inversionId = _context.SyvonixVistaCtrl.InvertSurvey(((int)InversionType));
                
                // A returned id of 0 or below is reported unchanged as the error code; for
                // example, -3 becomes ErrorCode -3.
                if (_inversionId <= 0)
                {
                    TriggerError(_inversionId);
                    return;
                }
                
                // The loop ends only when TriggerError or TriggerSuccess sets IsRunning to false,
                // so while the controller keeps reporting progress this thread keeps polling.
                IsRunning = true;
                while (IsRunning)
                {
                    Thread.Sleep(1000);
                    Refresh();
                }
            }

            private void ResetState()
            {
                PercentageDone = 0;
                HasFailed = false;
                ErrorCode = 0;
                IsRunning = false;
            }

            /// <summary>
            /// Marks the run as failed and stopped and stores the code. It keeps the given
            /// exception, or builds one that names the survey when a survey is available. OnError
            /// is raised before OnDone.
            /// </summary>
            private void TriggerError(int errorCode, Exception ex = null)
            {
                IsRunning = false;
                ErrorCode = errorCode;
                HasFailed = true;

                if (ex == null)
                {
                    LastException = (_context != null && _context.Survey != null)
                                        ? new Exception("Could not invert the survey '" + _context.Survey.Name +
                                                        "' the error code is: " + errorCode)
                                        : new Exception("Could not invert the survey the error code is: " + errorCode);
                }
                else
                {
                    LastException = ex;
                }

                OnError(this, errorCode);
                OnDone(this);
            }

            /// <summary>
            /// Repeated percentages are dropped so handlers see only changes. A first report of 0
            /// after a reset raises nothing, because PercentageDone is already 0.
            /// </summary>
            private void TriggerProgression(int percentageDone)
            {
                if (PercentageDone == percentageDone) return;
                PercentageDone = percentageDone;
                OnProgressChanged(this, percentageDone);
            }

            /// <summary>
            /// Success leaves ErrorCode and HasFailed as they were reset at the start, and raises
            /// OnSuccess before OnDone.
            /// </summary>
            private void TriggerSuccess()
            {
                IsRunning = false;
                OnSuccess(this);
                OnDone(this);
            }
            
            /// <summary>
            /// Checks, in this order: context, survey and controller are present; the survey is not
            /// deleted; the server state is not in error; the state is Loaded; no inversion is
            /// already running. The first failed check raises OnError and OnDone with code 0 and a
            /// descriptive exception, so StartSynch or StartAsynch return false after the events
            /// have fired.
            /// </summary>
            private bool InitializeInversion()
            {
                ResetState();
                
                if (!(_context != null && _context.Survey != null) || _context.SyvonixVistaCtrl == null)
                {
                    TriggerError(0, new Exception("Context, Survey or SyvonixVistaCtrl is null"));
                    return false;
                }

                if (_context.Survey.IsDeleted)
                {
                    TriggerError(0, new Exception("Cannot invert and reload deleted survey"));
                    return false;
                }

                // A new state object is built here, and it queries the controller in its
                // constructor, so the checks use fresh server information.
                TalraRelState state = SurveyFactory.GetSurveyState(_context);
                if (state.State == eSurveyGlobalState.InError)
                {
                    TriggerError(0, new Exception("The survey '" + _context.Survey.Name + "' is in error state inside SyvonixVistaServer"));
                    return false;
                }
                if (state.State != eSurveyGlobalState.Loaded)
                {
                    TriggerError(0, new Exception("The survey '" + _context.Survey.Name + "' is not loaded, state code is: " + state.State ));
                    return false;
                }
                if (state.IsInverting)
                {
                    TriggerError(0, new Exception("The survey '" + _context.Survey.Name + " is currently inverting"));
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Snapshot of the survey's status on its server, filled by Refresh from the constructor.
        /// Its values change only when Refresh is called again.
        /// </summary>
        private class SurveyState : TalraRelState
        {
            private readonly IContext _context;
              
            public SurveyState(IContext context)
            {
                _context = context;
                Refresh();
            }

            public int InterviewCount { get; private set; }

            public int QuestionCount { get; private set; }

            public int CalculatedQuestionCount { get; private set; }

            public eSurveyGlobalState State { get; private set; }
          
            public DateTime LoadSurveyTime { get; private set; }

            public DateTime LoadDataTime { get; private set; }

            public bool IsInverted { get; private set; }

            public bool IsInverting { get; private set; }

            public int InversionProgress { get; private set; }

            /// <summary>
            /// Fills a DorreVan.Survey through the controller and copies its fields into the
            /// properties. On failure it returns false, sets LastException and leaves earlier
            /// values untouched, so a failed first refresh leaves every property at its default.
            /// </summary>
            public bool Refresh()
            {
                if (!(_context != null && _context.Survey != null) || _context.SyvonixVistaCtrl == null)
                {
                    LastException = new Exception("Context, Survey or SyvonixVistaCtrl is null");
                    return false;
                }
                
                DorreVan.Survey state = new DorreVan.Survey();

                short result = _context.SyvonixVistaCtrl.GetSurveyInformation(_context.Survey.Id, state);

                // Only 0 counts as success; any other code is kept in the exception message.
                if (result != 0)
                {
                    LastException = new Exception("Cannot obtain the survey information the error code returned is : " + result);
                    return false;
                }

                // The numeric state is cast straight to the enum, so a value outside its named
                // members is kept as is, and StatusAsString then returns an empty string for it.
                State = (eSurveyGlobalState) state.nState;
                InterviewCount = state.lInterviewCount;
                QuestionCount = state.lQuestionCount;
                CalculatedQuestionCount = state.lCalculatedCount;
                IsInverted = Converter.ToBoolean(state.isInverted);
                IsInverting = Converter.ToBoolean(state.isInverting);
                InversionProgress = state.lInversionProgression;
                LoadDataTime = state.timLoadData;
                LoadSurveyTime = state.timLoadSurvey;

                return true;
            }

            public Exception LastException { get; private set; }

            /// <summary>
            /// Gives the status text used in the JSON output; any state not listed in the switch
            /// yields an empty string.
            /// </summary>
            private string StatusAsString()
            {
                string status = "";
                switch (State)
                {
                    case eSurveyGlobalState.NotLoaded:
                        status = "notLoaded";
                        break;
                    case eSurveyGlobalState.Loading:
                        status = "loading";
                        break;
                    case eSurveyGlobalState.Loaded:
                        status = "loaded";
                        break;
                    case eSurveyGlobalState.InError:
                        status = "error";
                        break;
                    case eSurveyGlobalState.ToBeDeleted:
                        status = "toBeDeleted";
                        break;
                }

                return status;
            }

            /// <summary>
            /// Serializes part of the snapshot: the calculated-question count, the raw state value
            /// and the inversion progress are not written. Both times go through the ISO date
            /// conversion.
            /// </summary>
            public string ToJSON()
            {
                var json = new JSONBuilder();

                json.OpenObject();

                json.Append("interviewCount", InterviewCount);
                json.Append("questionCount", QuestionCount);
                json.Append("status", StatusAsString());
                json.Append("isInverted", IsInverted);
                json.Append("isInverting", IsInverting);
                json.Append("surveyLoadedAt", Converter.ToISODate(LoadSurveyTime));
                json.Append("dataLoadedAt", Converter.ToISODate(LoadDataTime));

                json.CloseObject();

                return json.ToString();
            }
        }

        /// <summary>
        /// A survey row backed by DbObjectBase, plus its list of data sources. The loading
        /// constructors copy ServerId out of the row and Save writes it back. The data-source list
        /// is null after a fast load, empty for a new survey, or loaded from the database, and each
        /// member that needs it loads it on demand.
        /// </summary>
        private sealed class Survey : DbObjectBase, TalraRel
        {
            #region Members and Constructors

            /// <summary>
            /// Null after a fast load; the DataSource getter, Save, AddDataSource and
            /// SetDataSourcesOrder load it when they find it null.
            /// </summary>
            private SurveyDataSourceCollection _dataSources;

            /// <summary>
            /// ServerId is not read here, so it stays 0 unless the caller sets it; only the value
            /// -1 makes Save pick a server.
            /// </summary>
            public Survey(IContext context)
                : base(context, Schemas.Table.Surveys)
            {
                Init();
                _dataSources = new SurveyDataSourceCollection();
            }

            public Survey(IContext context, int surveyId, bool fastLoad)
                : base(context, Schemas.Table.Surveys)
            {
                Init(surveyId);
                ServerId = MyDbObject[Schemas.Table.Surveys.ServerId].ValueAsInt;

                if (fastLoad) return;

                _dataSources = new SurveyDataSourceCollection(surveyId);
            }
            
            /// <summary>
            /// ServerId is copied from the row supplied by a collection query, and data sources are
            /// read only when isFastLoad is false.
            /// </summary>
            public Survey(IContext context, DbObjectComposite dbObject, bool isFastLoad)
                : base(context, Schemas.Table.Surveys)
            {
                Init(dbObject);
                ServerId = MyDbObject[Schemas.Table.Surveys.ServerId].ValueAsInt;

                if (isFastLoad) return;

                _dataSources = new SurveyDataSourceCollection(Id);
            }

            #endregion

            #region Overriden methods

            /// <summary>
            /// Looks for another row with the same name but a different Id. For a new survey the Id
            /// is 0, so every row with that name counts. The query goes to the base check, which
            /// decides the result.
            /// </summary>
            protected override bool IsRiskOfDuplicate()
            {
                string sql = "SELECT [" + MyDbObject.SchemaEntity.Id + "] FROM [" + MyDbObject.SchemaEntity.TableName +
                             "] WHERE [" + MyDbObject.SchemaEntity.Name + "]='" + Query.FormatString(Name) + "' AND [" +
                             MyDbObject.SchemaEntity.Id + "]<>" + Id;
                return IsRiskOfDuplicate(sql);
            }

            /// <summary>
            /// Validates first, then writes the row, and only after the row has an Id saves the
            /// buffered data sources and informs the controllers. An early return before the row
            /// save leaves the database as it was. If a data source of a new survey then fails to
            /// save, false is returned with the survey row already stored.
            /// </summary>
            public override bool Save()
            {
                if (IsRiskOfDuplicate())
                {
                    return false;
                }

                // After a fast load the data-source list has not been created yet, so it is loaded here.
                if (_dataSources == null) _dataSources = new SurveyDataSourceCollection(Id);
                // A survey is never saved without at least one data source, whether it is new or
                // existing.
                if (_dataSources.Count == 0)
                {
                    SetException(new Exceptions.CouldNotSaveException(this, "At least one data source is expected"), true);
                    return false;
                }

                // License checks apply only to new surveys: the license state must be Ok and the
                // count of non-deleted surveys must be below MaxSurveys. For example, with
                // MaxSurveys 10 and 10 existing surveys the save is refused.
                bool isNewSurvey = Id == 0;

                if (isNewSurvey)
                {
                    ILicense license = LicenseFactory.GetLicense();
                    if (license.GetState() != eLicenceState.Ok)
                    {
                        SetException(new Exceptions.InvalidLicenseException(), true);
                        return false;
                    }

                    if (SurveyFactory.GetSurveyCount() >= license.MaxSurveys)
                    {
                        SetException(new Exceptions.MaximumItemReachedException(this), true);
                        return false;
                    }
                }
                // The value -1 asks for automatic placement through GetBetterServer before the row
                // is written.
                if (ServerId == -1)
                {
                    ServerId = GetBetterServer();
                }

                // The stored server is read before the row is overwritten. A move is detected only
                // for an existing survey whose stored server is nonzero and differs; for example,
                // stored 3 and ServerId 5 unloads the survey from 3 and loads it on 5 after the
                // save.
                var previousServerId = MyDbObject[Schemas.Table.Surveys.ServerId].ValueAsInt;
                var serverHasChanged = !isNewSurvey && previousServerId != 0 && previousServerId != ServerId;
                var previousServerForUnload = previousServerId;

                MyDbObject[Schemas.Table.Surveys.ServerId].Value = ServerId;

                if (!MyDbObject.Save())
                {
                    SetException(MyDbObject.LastException, false);
                    return false;
                }

                if (isNewSurvey)
                {
                    // Every data source added while Id was 0 is saved here.
                    for (int i = 0; i < _dataSources.Count; i++)
                    {
                        // Buffered data sources were created with SurveyId 0, so each gets the new
                        // Id before it is inserted.
                        _dataSources[i].SurveyId = Id;
                        if (!_dataSources[i].Save())
                        {
                            SetException(_dataSources[i].LastException, false);
                            return false;
                        }
                    }
                    
                    // The new survey is loaded on its chosen server. Settings rows are then added
                    // for group 1, and also for the user's group when it differs, and finally the
                    // controller reloads user information so the new access is picked up.
                    var ctrl = SyvonixVistaCtrlFactory.GetForGlobalUsage(Context, ServerId);
                    if (ctrl != null) ctrl.LoadNewSurveyAtomic(Id);
                    
                    SurveySettingsFactory.AddSurvey(Context, Id, 1);
                    
                    if (Context.User.GroupId != 1)
                    {
                        SurveySettingsFactory.AddSurvey(Context, Id, Context.User.GroupId);
                    }

                    if (ctrl != null) ctrl.ReloadUserInformationAtomic();
                }

                // when the server has changed notify the controllers
                if (serverHasChanged)
                {
                    var ctrlA = SyvonixVistaCtrlFactory.GetForGlobalUsage(Context, previousServerForUnload);
                    if (ctrlA != null) ctrlA.UnloadSurveyAtomic(Id);

                    var ctrlB = SyvonixVistaCtrlFactory.GetForGlobalUsage(Context, ServerId);
                    if (ctrlB != null) ctrlB.LoadNewSurveyAtomic(Id);
                }

                return true;
            }

            /// <summary>
            /// Runs the base delete first and stops if it fails. It then unloads the survey from
            /// its server and disables every task of the survey by setting the flag to -1. The
            /// method returns true once the base delete has succeeded.
            /// </summary>
            public override bool Delete()
            {
                if (!base.Delete()) return false;

                var ctrl = SyvonixVistaCtrlFactory.GetForGlobalUsage(Context, ServerId);
                if (ctrl != null) ctrl.UnloadSurveyAtomic(Id);

                //deactivate all tasks for the survey
                string sql = "UPDATE " + Schemas.Table.Tasks.TableName + " SET " + Schemas.Table.Tasks.IsDisabled + "=-1 WHERE " + Schemas.Table.Tasks.SurveyId + "=" + Id;
                Query query = QueryFactory.GetQuery();
                query.Execute(sql);

                return true;
            }

            /// <summary>
            /// Queues deletes of all rows tied to the survey into one transaction, then removes the
            /// survey row itself through the base class. Package and folder ids are read first
            /// because their child rows are keyed by those ids, and the child deletes are queued
            /// before their parents.
            /// </summary>
            public override bool Remove()
            {
                var query = QueryFactory.GetQuery();

                var qt = new QueryTransaction();
                qt.Add("DELETE FROM " + Schemas.Table.GroupSurveyPackages.TableName + " WHERE " +
                       Schemas.Table.GroupSurveyPackages.SurveyId + "=" + MyDbObject.Id);
                qt.Add("DELETE FROM " + Schemas.Table.SurveyDataSource.TableName + " WHERE " +
                       Schemas.Table.SurveyDataSource.SurveyId + "=" + MyDbObject.Id);

                string sql = "SELECT " + Schemas.Table.SurveyPackages.Id + " FROM " + Schemas.Table.SurveyPackages.TableName +
                             " WHERE " + Schemas.Table.SurveyPackages.SurveyId + "=" + MyDbObject.Id;
                IDataReader r = query.GetReader(sql);
                // Each package row adds one delete for its removed items, so a survey with 3
                // packages queues 3 such statements.
                while (r.Read())
                {
                    qt.Add("DELETE FROM AV_Package_RemovedItems WHERE PackageId=" + r["PackageId"]);
                }
                r.Close();
                qt.Add("DELETE FROM AV_Packages WHERE SurveyId=" + MyDbObject.Id);

                sql = "SELECT FolderId FROM AV_Folders WHERE SurveyId=" + MyDbObject.Id;
                r = query.GetReader(sql);
                while (r.Read())
                {
                    qt.Add("DELETE FROM AV_FolderContent WHERE FolderId=" + r["FolderId"]);
                }
                r.Close();
                qt.Add("DELETE FROM AV_Folders WHERE SurveyId=" + MyDbObject.Id);
                qt.Add("DELETE FROM AV_GroupSurveyPlugIn WHERE SurveyId=" + MyDbObject.Id);

                qt.Add("DELETE FROM " + Schemas.Table.ProfileQuestions.TableName + " WHERE " +
                       Schemas.Table.ProfileQuestions.SurveyId + "=" + MyDbObject.Id);
                qt.Add("DELETE FROM " + Schemas.Table.SurveyRemovedLanguages.TableName + " WHERE " +
                       Schemas.Table.SurveyRemovedLanguages.SurveyId + "=" + MyDbObject.Id);
                qt.Add("DELETE FROM " + Schemas.Table.SubPopulations.TableName + " WHERE " +
                       Schemas.Table.SubPopulations.SurveyId + "=" + MyDbObject.Id);
                qt.Add("DELETE FROM " + Schemas.Table.CalculatedQuestions.TableName + " WHERE " +
                       Schemas.Table.CalculatedQuestions.SurveyId + "=" + MyDbObject.Id);
                qt.Add("DELETE FROM " + Schemas.Table.Weightings.TableName + " WHERE " +
                       Schemas.Table.Weightings.SurveyId + "=" + MyDbObject.Id);
                qt.Add("DELETE FROM " + Schemas.Table.Tasks.TableName + " WHERE " +
                       Schemas.Table.Tasks.SurveyId + "=" + MyDbObject.Id);
                // All queued statements run together as one transaction, after both readers have
                // been closed.
                query.Execute(qt);

                return base.Remove();
            }

            #endregion

            #region TalraRel Implementation
            /// <summary>
            /// Returns the first data source in order, or null when the survey has none. A null or
            /// empty list is reloaded from the database by Id each time, so a survey without
            /// sources queries on every call. For a new survey with buffered sources the in-memory
            /// list is used.
            /// </summary>
            public TalraRelDataSource DataSource
            {
                get
                {
                    if (_dataSources == null)
                    {
                        _dataSources = new SurveyDataSourceCollection(Id);
                    }
                    else if (_dataSources.Count == 0)
                    {
                        _dataSources = new SurveyDataSourceCollection(Id);
                    }

                    return _dataSources.Count == 0 ? null : _dataSources[0];
                }
            }

            public string Description
            {
                get { return MyDbObject[Schemas.Table.Surveys.Description].ValueAsString; }
                set { MyDbObject[Schemas.Table.Surveys.Description].Value = value; }
            }

            /// <summary>
            /// Stored as an int column and cast to and from the enum; CaptionInProfile below works
            /// the same way.
            /// </summary>
            public eCaptionType CaptionInTree
            {
                get { return (eCaptionType)MyDbObject[Schemas.Table.Surveys.CaptionInTree].ValueAsInt; }
                set { MyDbObject[Schemas.Table.Surveys.CaptionInTree].Value = (int)value; }
            }

            public eCaptionType CaptionInProfile
            {
                get { return (eCaptionType)MyDbObject[Schemas.Table.Surveys.CaptionInProfile].ValueAsInt; }
                set { MyDbObject[Schemas.Table.Surveys.CaptionInProfile].Value = (int)value; }
            }

            public bool IsShowDK
            {
                get { return MyDbObject[Schemas.Table.Surveys.ShowDK].ValueAsBool; }
                set { MyDbObject[Schemas.Table.Surveys.ShowDK].Value = value; }
            }
            
            public bool IsShowNA
            {
                get { return MyDbObject[Schemas.Table.Surveys.ShowNA].ValueAsBool; }
                set { MyDbObject[Schemas.Table.Surveys.ShowNA].Value = value; }
            }


            public bool SelectDKByDefault
            {
                get { return MyDbObject[Schemas.Table.Surveys.SelectDKByDefault].ValueAsBool; }
                set { MyDbObject[Schemas.Table.Surveys.SelectDKByDefault].Value = value; }
            }

            public bool SelectNAByDefault
            {
                get { return MyDbObject[Schemas.Table.Surveys.SelectNAByDefault].ValueAsBool; }
                set { MyDbObject[Schemas.Table.Surveys.SelectNAByDefault].Value = value; }
            }

            public int DefaultLanguageId
            {
                get { return MyDbObject[Schemas.Table.Surveys.DefaultLanguageId].ValueAsInt; }
                set { MyDbObject[Schemas.Table.Surveys.DefaultLanguageId].Value = value; }
            }

            /// <summary>
            /// Read-only here; within this class SetLastUsedToNow is its only writer.
            /// </summary>
            public double LastUsed { get{ return MyDbObject[Schemas.Table.Surveys.LastUsed].ValueAsDouble; } }

            public bool ShowCompletedOnly
            {
                get { return MyDbObject[Schemas.Table.Surveys.ShowCompletedOnly].ValueAsBool; }
                set { MyDbObject[Schemas.Table.Surveys.ShowCompletedOnly].Value = value; }
            }

            /// <summary>
            /// Reloads only the survey's data, on the controller for the stored ServerId. A return
            /// of 0 is success, and any other code is wrapped in the exception.
            /// </summary>
            public bool ReloadData()
            {
                ISyvonixVistaCtrl ctrl = SyvonixVistaCtrlFactory.GetForGlobalUsage(Context, ServerId);
                if (ctrl == null)
                {
                    SetException(new Exceptions.NullSyvonixVistaCtrlException(), true);
                    return false;
                }
                short result = ctrl.ReloadSurveyDataAtomic(Id);
                if (result == 0) return true;

                SetException(new Exceptions.SyvonixVistaCtrlCouldNotReloadException(this, result), true);
                return false;
            }

            /// <summary>
            /// Stores the current local time as an OLE Automation date and saves the row at once,
            /// so any other pending field changes are saved along with it.
            /// </summary>
            public void SetLastUsedToNow()
            {
                MyDbObject[Schemas.Table.Surveys.LastUsed].Value = DateTime.Now.ToOADate();
                MyDbObject.Save();
            }

            /// <summary>
            /// Builds a data source from a file path. For types other than DIMENSION the path
            /// itself is the connection string; for DIMENSION the path is placed into a template. A
            /// saved survey inserts the source at once and reloads its list. An unsaved one (Id 0)
            /// keeps it in memory until Save inserts it.
            /// </summary>
            public bool AddDataSource(string filePath, eDataSourceType dataSourceType)
            {
                var connectionString = filePath;
                var file = new FileInfo(filePath);

                if (dataSourceType == eDataSourceType.DIMENSION)
                {
                    // Template in which {0} takes the file path and {1} takes the provider type
                    // chosen from the file extension.
                    const string odbc =
                        "Provider=mrOleDB.Provider;Persist Security Info=False;User ID=\"\";Data Source={1};Location={0};Extended Properties=\"\";Initial Catalog={0};Mode=ReadWrite;MR Init MDSC={1};MR Init MDM Version=\"\";MR Init MDM Language=\"\";MR Init MDM Context=\"\";MR Init MDM Label Type=\"\";MR Init MDM Access=0;MR Init MDM DataSource Use=0;MR Init MDM Version Variable=False;MR Init Category Names=0;MR Init Category Values=0;MR Init Allow Dirty=False;MR Init Validation=True;MR Init Input Locale=0;MR Init Output Locale=0;MR Init Project=\"\";MR Init Custom=\"\";MR Init MDM Document=\"\"";

                    string odbcDataSourceType = string.Empty;
                    // Reduces the extension to a single leading dot; for example, "data.pkd" gives
                    // ".pkd". The comparison is case-sensitive, so ".PKD", or a file without an
                    // extension, leaves the type empty.
                    var extension = "."+file.Extension.Replace(".", string.Empty);
                    if (extension == ".pkd")
                    {
                        odbcDataSourceType = "mrQvDsc";
                    }
                    else if (extension == ".sav")
                    {
                        odbcDataSourceType = "mrSavDsc";
                    }

                    connectionString = string.Format(odbc, filePath, odbcDataSourceType);
                }

                if (_dataSources == null) _dataSources = new SurveyDataSourceCollection(Id);

                // Name is the file name with every ".qes" removed. Order is the current count, so
                // the first source gets 0 and the next gets 1.
                var newDataSource =
                    new SurveyDataSource
                        {
                            Name = file.Name.Replace(".qes", string.Empty),
                            Type = dataSourceType,
                            ConnectionString = connectionString,
                            SurveyId = Id,
                            Order = _dataSources.Count
                        };

                
                if (Id != 0)
                {
                    if (!newDataSource.Save())
                    {
                        SetException(newDataSource.LastException, false);
                        return false;
                    }

                    // Reloading after the insert puts the stored row, with its new id, into the
                    // list.
                    _dataSources = new SurveyDataSourceCollection(Id);
                }
                else
                {
                    _dataSources.Add(newDataSource);
                }

                return true;
            }

            /// <summary>
            /// Unlike ReloadData, the controller is chosen for this survey object and reloads the
            /// survey it treats as current; 0 is success.
            /// </summary>
            public bool Reload()
            {
                ISyvonixVistaCtrl ctrl = SyvonixVistaCtrlFactory.GetForSurvey(Context, this);
                if (ctrl == null)
                {
                    SetException(new Exceptions.NullSyvonixVistaCtrlException(), true);
                    return false;
                }

                short result = ctrl.ReloadCurrentSurveyAtomic();
                if (result == 0) return true;
                
                SetException(new Exceptions.SyvonixVistaCtrlCouldNotReloadException(this, result), true);
                return false;
            }

            /// <summary>
            /// Deletes the data-source row with the given id, stores the query's exception on
            /// failure, and otherwise reloads this survey's list from the database.
            /// </summary>
            public bool RemoveDataSource(int dataSourceId)
            {
                string sql = "DELETE FROM " + Schemas.Table.SurveyDataSource.TableName + " WHERE " + Schemas.Table.SurveyDataSource.Id + "=" + dataSourceId;
                Query q = QueryFactory.GetQuery();
                if (!q.Execute(sql))
                {
                    SetException(q.LastException, false);
                    return false;
                }
                _dataSources = new SurveyDataSourceCollection(Id);
                return true;
            }

            /// <summary>
            /// Takes ids separated by semicolons and writes positions starting at 1 in the given
            /// order, all in one transaction, then reloads the list. Empty entries are skipped and
            /// use no position, so entries "12" and "7" get positions 1 and 2. Any id that does not
            /// parse as an invariant integer stops the method before anything is written.
            /// </summary>
            public bool SetDataSourcesOrder(string order)
            {
                string sqlToExecute = "UPDATE " + Schemas.Table.SurveyDataSource.TableName + " SET [" + Schemas.Table.SurveyDataSource.Order + "]={0} WHERE " + Schemas.Table.SurveyDataSource.Id + "={1}";
                string[] ids = order.Split(';');

                if (_dataSources == null) _dataSources = new SurveyDataSourceCollection(Id);
                if (ids.Length != _dataSources.Count - 1)
                {
                    SetException(new Exception("The count of ids don't match"), true);
                    return false;
                }


                var qt = new QueryTransaction();
                int i = 1;

                foreach (var id in ids.Where(id => id != string.Empty))
                {
                    int dataSourceId;
                    if (!int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out dataSourceId))
                    {
                        SetException(new Exception("Invalid data source id"), true);
                        return false;
                    }
                    qt.Add(string.Format(sqlToExecute, i, dataSourceId));
                    i++;
                }
                Query q = QueryFactory.GetQuery();

                if (!q.Execute(qt))
                {
                    SetException(q.LastException, false);
                    return false;
                }

                _dataSources = new SurveyDataSourceCollection(Id);
                return true;
            }

            /// <summary>
            /// Plain property, not bound to the row: Save copies it into the row and the loading
            /// constructors copy it out.
            /// </summary>
            public int ServerId { get; set; }

            public bool UseInvertData { 
                get { return MyDbObject[Schemas.Table.Surveys.IsInverted].ValueAsBool; } 
                set { MyDbObject[Schemas.Table.Surveys.IsInverted].Value = value; } 
            }

            public int CCASurveyId { get { return MyDbObject[Schemas.Table.Surveys.CCASurveyId].ValueAsInt; } set { MyDbObject[Schemas.Table.Surveys.CCASurveyId].Value = value; } }
            public int CCAServerId { get { return MyDbObject[Schemas.Table.Surveys.CCAServerId].ValueAsInt; } set { MyDbObject[Schemas.Table.Surveys.CCAServerId].Value = value; } }
            public eDataStorageType DataStorageType { get { return (eDataStorageType) MyDbObject[Schemas.Table.Surveys.DataStorage].ValueAsInt; } set { MyDbObject[Schemas.Table.Surveys.DataStorage].Value = ((int)value); } }
            #endregion

            /// <summary>
            /// Picks a server id for a survey. The first pass takes the installed server with the
            /// lowest peak memory, skipping servers that report -1; on a tie the earlier server
            /// stays. Only if none qualifies, a second pass takes the installed server with the
            /// fewest surveys. Otherwise the current server is used. Example: A at 500, B at -1, C
            /// at 300 picks C.
            /// </summary>
            private int GetBetterServer()
            {
                var serverController = Exchange.ServerFactory.GetRootServerCollection(Context);
            
                var charger = serverController.GetEnumerator();

                long smallestMemoryLoad = -1;
                Exchange.IServer smallerSyvonixVistaServer = null;

                // first detect the server with a better memory load available (not installed servers are not taken into account)
                // if no servers have a memory load information then the server with the smallest of surveys is taken into account
                // if none of the servers have information the current server is used
                while (charger.MoveNext())
                {
                    if (charger.Current.SyvonixVistaServer.LoadingMode ==
                        Exchange.eComponentLoadingMode.NotInstalled)
                    {
                        continue;
                    }

                    long memory = charger.Current.SyvonixVistaServer.GetPeakMemoryUsage();

                    // Servers whose memory reads -1 are skipped. The first remaining installed
                    // server is taken as the starting candidate.
                    if (memory == -1) continue; // avoid bad connection servers
                    if (smallerSyvonixVistaServer == null)
                    {
                        smallestMemoryLoad = memory;
                        smallerSyvonixVistaServer = charger.Current;

                    }
                    else
                    {
                        if (memory < smallestMemoryLoad)
                        {
                            smallestMemoryLoad = memory;
                            smallerSyvonixVistaServer = charger.Current;
                        }
                    }
                }
                
                var smallestSurveysCount = -1;
                if (smallerSyvonixVistaServer == null)
                {
                    // Restarts the same enumerator for the second pass over the server collection.
                    charger.Reset();
                    while (charger.MoveNext())
                    {
                        if (charger.Current.SyvonixVistaServer.LoadingMode ==
                        Exchange.eComponentLoadingMode.NotInstalled)
                        {
                            continue;
                        }

                        var obj = charger.Current.GetSurveysCount();

                        if (smallerSyvonixVistaServer == null)
                        {
                            smallestSurveysCount = obj;
                            smallerSyvonixVistaServer = charger.Current;
                        }
                        else
                        {
                            // A server must have strictly fewer surveys to replace the candidate,
                            // so the first server with the lowest count wins.
                            if (obj >= smallestSurveysCount) continue;
                            smallestSurveysCount = obj;
                            smallerSyvonixVistaServer = charger.Current;
                        }
                    }
                }

                if (smallerSyvonixVistaServer == null)
                {
                    smallerSyvonixVistaServer = Exchange.ServerFactory.GetCurrentServer(Context);
                }

                return smallerSyvonixVistaServer.Id;
            }
            
            /// <summary>
            /// Only id, name and description are written.
            /// </summary>
            public string ToJSON()
            {
                var json = new JSONBuilder();

                json.OpenObject();
                json.Append("id", Id);
                json.Append("name", Name);
                json.Append("description", Description);
                json.CloseObject();

                return json.ToString();
            }
        }

        /// <summary>
        /// List of fast-loaded surveys. Each constructor builds a SELECT on the surveys table, and
        /// Init turns every row into a Survey without reading its data sources.
        /// </summary>
        private class SurveyCollection : BasicListBase<TalraRel>, TalraRelCollection
        {
            private readonly IContext _context;

            /// <summary>
            /// Reads package rows for the surveys that the user's group has a group-level row for,
            /// keeping the group-level rows and the user's own rows. They are ordered by survey,
            /// then user, so a group row (UserId 0) comes before a user row with a higher id.
            /// Administrators get every such survey. For others, a row with IsOffLine 0 adds the
            /// survey, and a user row with IsOffLine neither 0 nor -9999 takes it out again.
            /// </summary>
            public SurveyCollection(IContext context, bool load = true)
            {
                _context = context;
                if (!load) return;
                if (context == null || context.User == null) return;
                var rightUser = new VelsaTix.User.Right(context, context.User.RightId);
                // Administrator status is taken from the Visible flag of the right's
                // Administration entry.
                bool isAdmin = rightUser.Administration["Administration"].Visible;
                string sqlQuery = "SELECT AV_GroupSurveyPackages.SurveyId, " +
                                    "AV_GroupSurveyPackages.UserId, AV_GroupSurveyPackages.IsOffLine " +
                                    "FROM AV_GroupSurveyPackages INNER JOIN " +
                                    "AV_Surveys ON " +
                                    "AV_GroupSurveyPackages.SurveyId = AV_Surveys.SurveyId " +
                                    "WHERE (AV_Surveys.isDeleted = 0) " +
                                    "AND AV_GroupSurveyPackages.SurveyId IN " +
                                    "(SELECT DISTINCT SurveyId FROM " +
                                    "AV_GroupSurveyPackages WHERE UserId = 0 AND " +
                                    "GroupId = " + _context.User.GroupId +
                                    ")  AND ((AV_GroupSurveyPackages.UserId = " + _context.User.Id + ") OR " +
                                    "(AV_GroupSurveyPackages.GroupId = " + _context.User.GroupId +
                                    " AND AV_GroupSurveyPackages.UserId = 0)) " +
                                    "ORDER BY AV_GroupSurveyPackages.SurveyID, AV_GroupSurveyPackages.UserID;";

                // Despite its name, this list holds the ids that are loaded into the collection.
                // Example for a non-administrator: a group row with 0 followed by a user row with
                // 1 leaves the survey out, while a group row with 1 followed by a user row with 0
                // includes it.
                IList<int> surveyToHide = new List<int>();
                Query query = QueryFactory.GetQuery();
                IDataReader result = query.GetReader(sqlQuery);
                while (result.Read())
                {
                    var surveyId = (int)result["SurveyId"];
                    var userId = (int)result["UserId"];
                    var isOffLine = (int)result["IsOffLine"];
                    if (isAdmin)
                    {
                        if (!surveyToHide.Contains(surveyId))
                        {
                            surveyToHide.Add(surveyId);
                        }
                    }
                    else
                    {
                        if (userId == 0)
                        {
                            if (isOffLine == 0 &&
                                !surveyToHide.Contains(surveyId))
                            {
                                surveyToHide.Add(surveyId);
                            }

                        }
                        else
                        {
                            if (isOffLine == 0 &&
                                !surveyToHide.Contains(surveyId))
                            {
                                surveyToHide.Add(surveyId);
                            }
                            else if (isOffLine != 0 &&
                                     isOffLine != -9999 &&
                                     surveyToHide.Contains(surveyId))
                            {
                                surveyToHide.Remove(surveyId);
                            }
                        }
                    }
                }
                result.Close();

                // With no ids the collection stays empty and no second query runs.
                if (surveyToHide.Count == 0) return;

                // Builds a comma-separated id list in invariant format, such as 4,9,12, for the IN
                // clause.
                string listOfIds = "";
                foreach (var surveyId in surveyToHide)
                {
                    if (listOfIds.Length != 0) listOfIds += ",";
                    listOfIds += surveyId.ToString(CultureInfo.InvariantCulture);
                }
                string sql = "SELECT * FROM AV_Surveys WHERE SurveyId IN (" + listOfIds + ") ORDER BY Name";
                Init(sql);
            }

            public SurveyCollection(IContext context, VelsaTix.User.IGroup myGroup)
            {
                _context = context;
                string sqlQuery = "SELECT DISTINCT AV_Surveys.* FROM " +
                                "AV_Surveys INNER JOIN " +
                                "AV_GroupSurveyPackages ON " +
                                "AV_Surveys.SurveyId = AV_GroupSurveyPackages.SurveyId " +
                                "WHERE AV_GroupSurveyPackages.GroupId=" +
                                myGroup.Id + " AND AV_GroupSurveyPackages.UserId=0 " +
                                "AND AV_Surveys.isDeleted=0 ORDER BY AV_Surveys.name";
                Init(sqlQuery);
            
            }

            /// <summary>
            /// Runs the caller's query as given; its rows must carry the surveys table's columns,
            /// because each row is read into a survey record.
            /// </summary>
            public SurveyCollection(IContext context, string sqlQuery)
            {
                _context = context;
                Init(sqlQuery);
            }
            
            /// <summary>
            /// Every row becomes a Survey through the fast-load constructor, so data sources are
            /// read only when a survey needs them.
            /// </summary>
            private void Init(string sqlQuery)
            {
                Query query = QueryFactory.GetQuery();
                IDataReader result = query.GetReader(sqlQuery);
                while (result.Read())
                {
                    var dbObject = new DbObjectComposite(_context, Schemas.Table.Surveys, result);
                    Add(new Survey(_context, dbObject, true));
                }
                result.Close();
            }

            /// <summary>
            /// Concatenates each survey's object JSON through the builder, in collection order.
            /// </summary>
            public string ToJSON()
            {
                var json = new JSONBuilder();

                foreach (TalraRel survey in this)
                {
                    json.Append(survey.ToJSON());
                }

                return json.ToString();
            }

        }

        /// <summary>
        /// One data-source row held as a field collection. The parameterless constructor reads the
        /// table schema to get empty fields; the other wraps fields already read from a row.
        /// </summary>
        private class SurveyDataSource : TalraRelDataSource
        {
            private readonly Query _mMyQuery;
            private IDbFieldCollection _mArrDbFields;
            
            public SurveyDataSource()
            {
                LastException = null;
                _mMyQuery = QueryFactory.GetQuery();
                _mArrDbFields = DbObjectFactory.GetDbFieldCollection(_mMyQuery.GetSchemaTable(Schemas.Table.SurveyDataSource.TableName));
            }

            public SurveyDataSource(IDbFieldCollection fields)
            {
                LastException = null;
                _mMyQuery = QueryFactory.GetQuery();
                _mArrDbFields = fields;
            }

            public int Id
            {
                get { return _mArrDbFields[Schemas.Table.SurveyDataSource.Id].ValueAsInt; }
            }
            /// <summary>
            /// Return the data source name (if an access query, it would return query name)
            /// </summary>
            public string Name
            {
                get { return _mArrDbFields[Schemas.Table.SurveyDataSource.Name].ValueAsString; }
                set { _mArrDbFields[Schemas.Table.SurveyDataSource.Name].Value = value; }
            }

            public string ConnectionString
            {
                get { return _mArrDbFields[Schemas.Table.SurveyDataSource.ConnectionString].ValueAsString; }
                set { _mArrDbFields[Schemas.Table.SurveyDataSource.ConnectionString].Value = value; }
            }

            public int SurveyId
            {
                get { return _mArrDbFields[Schemas.Table.SurveyDataSource.SurveyId].ValueAsInt; }
                set { _mArrDbFields[Schemas.Table.SurveyDataSource.SurveyId].Value = value; }
            }

            public int Order
            {
                get { return _mArrDbFields[Schemas.Table.SurveyDataSource.Order].ValueAsInt; }
                set { _mArrDbFields[Schemas.Table.SurveyDataSource.Order].Value = value; }
            }

            public eDataSourceType Type
            {
                get { return (eDataSourceType)_mArrDbFields[Schemas.Table.SurveyDataSource.Type].ValueAsInt; }
                set { _mArrDbFields[Schemas.Table.SurveyDataSource.Type].Value = (int)value; }
            }

            public Exception LastException { get; private set; }

            /// <summary>
            /// Inserts when Id is 0 and updates otherwise. After an insert the new row is read back
            /// by the returned id, so the fields, Id included, match the stored row. If that read
            /// yields no row, the previous fields are kept.
            /// </summary>
            public bool Save()
            {
                _mArrDbFields[Schemas.Table.SurveyDataSource.Id].IsAutoIncrement = true;
                if (Id == 0)
                {
                    var sql = Query.GetInsertQuery(Schemas.Table.SurveyDataSource.TableName, _mArrDbFields);
                    int id = 0;

                    if (!_mMyQuery.Execute(sql, ref id, Schemas.Table.SurveyDataSource.TableName, Schemas.Table.SurveyDataSource.Id))
                    {
                        LastException = _mMyQuery.LastException;
                        return false;
                    }

                    string sqlDbFields = "SELECT * FROM " + Schemas.Table.SurveyDataSource.TableName + " WHERE " + Schemas.Table.SurveyDataSource.Id + "=" + id;
                    var r = _mMyQuery.GetReader(sqlDbFields);
                    var hasSchema = _mMyQuery.GetSchemaTable(Schemas.Table.SurveyDataSource.TableName); 
                    if (r != null)
                    {
                        if (r.Read())
                        {
                            _mArrDbFields = DbObjectFactory.GetDbFieldCollection(hasSchema, r);
                        }
                        r.Close();
                    }
                }
                else
                {
                    // The update is keyed by the current Id value.
                    string sql = Query.GetUpdateQuery(Schemas.Table.SurveyDataSource.TableName, _mArrDbFields, " WHERE " + Schemas.Table.SurveyDataSource.Id + "=" + Id);
                    if (!_mMyQuery.Execute(sql))
                    {
                        LastException = _mMyQuery.LastException;
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The parameterless constructor serves new surveys. The other reads one survey's data
        /// sources ordered by Order, and a null reader leaves the list empty.
        /// </summary>
        private sealed class SurveyDataSourceCollection : BasicListBase<TalraRelDataSource>
        {
            public SurveyDataSourceCollection()
            {

            }

            public SurveyDataSourceCollection(int surveyId)
            {
                string sql = "SELECT * FROM " + Schemas.Table.SurveyDataSource.TableName + " WHERE " + Schemas.Table.SurveyDataSource.SurveyId + "=" + surveyId + " ORDER BY [" + Schemas.Table.SurveyDataSource.Order + "]";
                Query q = QueryFactory.GetQuery();
                IDataReader r = q.GetReader(sql);

                if (r == null) return;

                var schemaTable = q.GetSchemaTable(Schemas.Table.SurveyDataSource.TableName);
                while (r.Read())
                {
                    IDbFieldCollection fields = DbObjectFactory.GetDbFieldCollection(schemaTable, r);
                    
                    Add(new SurveyDataSource(fields));
                }
                r.Close();
            }
        }

        /// <summary>
        /// Matches calculated questions, sub-populations and weightings of the source context's
        /// survey to items with the same name in the target context, keyed by source id. When any
        /// context, survey or user is missing, all three maps stay empty.
        /// </summary>
        private class SurveyEquivalenceMap : TalraRelsEquivalenceMap
        {
            private readonly Hashtable _mSubPopMap = new Hashtable();
            private readonly Hashtable _mCalcMap = new Hashtable();
            private readonly Hashtable _mWeightMap = new Hashtable();

            public SurveyEquivalenceMap(IContext source, IContext target)
            {
                Source = source;
                Target = target;

                if (!(Source != null && source.Survey != null && source.User != null &&
                      Target != null && target.Survey != null && target.User != null)) return;
                CreateCalculatedQuestionsMap();
                CreateSubPopulationsMap();
                CreateWeightingsMap();
            }

            /// <summary>
            /// Matches by exact name, and when several source items share a name only the first
            /// one's id is used. Example: source "Region" with id 4 and a target "Region" maps 4 to
            /// the target object. Target items with no same-named source item are left out; if
            /// several targets share a name, the last one is kept.
            /// </summary>
            private void CreateSubPopulationsMap()
            {
                var sourceCollection = UserData.SubPopulationFactory.GetCollection(Source);
                var nameToId = new Hashtable();

                foreach (UserData.ISubPopulation subp in sourceCollection)
                {
                    if (!nameToId.ContainsKey(subp.Name))
                    {
                        nameToId.Add(subp.Name, subp.Id);
                    }
                }

                UserData.ISubPopulationCollection targetCollection = UserData.SubPopulationFactory.GetCollection(Target);

                foreach (UserData.ISubPopulation subp in targetCollection)
                {
                    if (nameToId.ContainsKey(subp.Name))
                    {
                        Add((int)nameToId[subp.Name], subp);
                    }
                }
            }
            /// <summary>
            /// The same name-based matching as for sub-populations, applied to calculated
            /// questions; duplicate source names keep the first id.
            /// </summary>
            private void CreateCalculatedQuestionsMap()
            {
                UserData.ICalculatedQuestionCollection sourceCollection = UserData.CalculatedQuestionFactory.GetCollection(Source);
                var nameToId = new Hashtable();

                foreach (UserData.ICalculatedQuestion calc in sourceCollection)
                {
                    if (!nameToId.ContainsKey(calc.Name))
                    {
                        nameToId.Add(calc.Name, calc.Id);
                    }
                }

                UserData.ICalculatedQuestionCollection targetCollection = UserData.CalculatedQuestionFactory.GetCollection(Target);

                foreach(UserData.ICalculatedQuestion calc in targetCollection)
                {
                    if (nameToId.ContainsKey(calc.Name))
                    {
                        Add((int) nameToId[calc.Name], calc);
                    }
                }
            }

            /// <summary>
            /// The same name-based matching, applied to weightings; the last matching target for a
            /// source id is kept.
            /// </summary>
            private void CreateWeightingsMap()
            {
                UserData.IWeightingCollection sourceCollection = UserData.WeightingFactory.GetCollection(Source);
                var nameToId = new Hashtable();

                foreach (UserData.IWeighting weight in sourceCollection)
                {
                    if (!nameToId.ContainsKey(weight.Name))
                    {
                        nameToId.Add(weight.Name, weight.Id);
                    }
                }

                UserData.IWeightingCollection targetCollection = UserData.WeightingFactory.GetCollection(Target);

                foreach (UserData.IWeighting weight in targetCollection)
                {
                    if (nameToId.ContainsKey(weight.Name))
                    {
                        Add((int)nameToId[weight.Name], weight);
                    }
                }
            }

            public IContext Source { get; private set; }
            
            public IContext Target { get; private set; }

            /// <summary>
            /// Adds or replaces, so the last mapping given for a source id is the one kept; the
            /// other two Add overloads behave the same way.
            /// </summary>
            public void Add(int sourceSubPopulationId, UserData.ISubPopulation targetSubPopulation)
            {
                if (_mSubPopMap.ContainsKey(sourceSubPopulationId))
                {
                    _mSubPopMap[sourceSubPopulationId] = targetSubPopulation;
                }
                else
                {
                    _mSubPopMap.Add(sourceSubPopulationId, targetSubPopulation);
                }
            }

            public bool HasTargetSubPopulation(int sourceSubPopulationId)
            {
                return _mSubPopMap.ContainsKey(sourceSubPopulationId);
            }

            /// <summary>
            /// Returns null when the source id has no mapping; the calculated-question and
            /// weighting lookups behave the same way.
            /// </summary>
            public UserData.ISubPopulation GetTargetSubPopulation(int sourceSubPopulationId)
            {
                if (HasTargetSubPopulation(sourceSubPopulationId))
                {
                    return (UserData.ISubPopulation) _mSubPopMap[sourceSubPopulationId];
                }

                return null;
            }

            public void Add(int sourceCalculatedQuestionId, UserData.ICalculatedQuestion targetCalcualtedQuestion)
            {
                if (_mCalcMap.ContainsKey(sourceCalculatedQuestionId))
                {
                    _mCalcMap[sourceCalculatedQuestionId] = targetCalcualtedQuestion;
                }
                else
                {
                    _mCalcMap.Add(sourceCalculatedQuestionId, targetCalcualtedQuestion);
                }
            }

            public bool HasTargetCalculatedQuestion(int sourceCalcualatedQuestionId)
            {
                return _mCalcMap.ContainsKey(sourceCalcualatedQuestionId);
            }

            public UserData.ICalculatedQuestion GetTargetCalculatedQuestion(int sourceCalculatedQuestionId)
            {
                if (HasTargetCalculatedQuestion(sourceCalculatedQuestionId))
                {
                    return (UserData.ICalculatedQuestion)_mCalcMap[sourceCalculatedQuestionId];
                }
                
                return null;
            }

            public void Add(int sourceWeightingId, UserData.IWeighting targetWeighting)
            {
                if (_mWeightMap.ContainsKey(sourceWeightingId))
                {
                    _mWeightMap[sourceWeightingId] = targetWeighting;
                }
                else
                {
                    _mWeightMap.Add(sourceWeightingId, targetWeighting);
                }
            }

            public bool HasTargetWeighting(int sourceWeightingId)
            {
                return _mWeightMap.ContainsKey(sourceWeightingId);
            }

            public UserData.IWeighting GetTargetWeighting(int sourceWeightingId)
            {
                if (HasTargetWeighting(sourceWeightingId))
                {
                    return (UserData.IWeighting)_mWeightMap[sourceWeightingId];
                }

                return null;
            }
        }
        
        /// <summary>
        /// Plain language entry. Visible starts true and is cleared by the collection for languages
        /// removed from the survey.
        /// </summary>
        private class SurveyLanguage : TalraRelLanguage
        {
            public SurveyLanguage(int id, string name, string abbreviation)
            {
                Id = id;
                Name = name;
                Abbreviation = abbreviation;
                Visible = true;
            }
            
            public int Id { get; set; }
            
            public string Name { get; set; }
            
            public string Abbreviation { get; set; }
            
            public bool Visible { get; set; }

            /// <summary>
            /// Writes id, name and abbreviation; visibility is not written.
            /// </summary>
            public string ToJSON()
            {
                var json = new JSONBuilder();

                json.OpenObject();

                json.Append("id", Id);
                json.Append("name", Name);
                json.Append("abbr", Abbreviation);

                json.CloseObject();

                return json.ToString();
            }
        }

        /// <summary>
        /// Languages of the context's survey, read from the controller during construction. Those
        /// listed as removed for the survey are kept but marked not visible.
        /// </summary>
        private sealed class SurveyLanguageCollection : BasicListBase<TalraRelLanguage>, TalraRelLanguageCollection
        {

            private readonly IContext _context;

            public SurveyLanguageCollection(IContext context)
            {
                _context = context;
                InitLanguages();
            }

            /// <summary>
            /// Gets a count plus parallel arrays of ids, names and abbreviations from the
            /// controller and adds one language per index. Any exception from that call is replaced
            /// by a generic one that is logged and stored, and the list stays empty. Afterwards the
            /// languages removed for this survey are hidden, not dropped.
            /// </summary>
            private void InitLanguages()
            {
                LastException = null;

                if (!(_context != null && _context.Survey != null) || _context.SyvonixVistaCtrl == null)
                {
                    SetException(new Exception("Context, Survey or SyvonixVistaCtrl is null"), "Try to initialize survey languages");
                    return;
                }

                object langCount, langIds, langNames, langAbbr;

                try
                {
                    _context.SyvonixVistaCtrl.GetLanguageList(out langCount, out langIds, out langNames, out langAbbr);
                }
                catch
                {
                    SetException(new Exception("Cannot get the list of languages"), "Try to initialize survey languages");
                    return;
                }

                // The out values are cast to an int and to object arrays; if the count exceeds an
                // array's length, the indexing below throws.
                var count = (int) langCount;
                var ids = (object[]) langIds;
                var names = (object[]) langNames;
                var abbreviations = (object[]) langAbbr;

                for (int i = 0; i < count; i++)
                {
                    Add(new SurveyLanguage((int) ids[i], names[i].ToString(), abbreviations[i].ToString()));
                }

                VerifyRemovedLanguages();
            }

            /// <summary>
            /// Reads the survey's removed language ids into a set, ignoring duplicate rows, then
            /// sets Visible to false for each listed language and to true for all others.
            /// </summary>
            private void VerifyRemovedLanguages()
            {
                var removedLanguages = new Hashtable();


                string sql = "SELECT LanguageId FROM AV_Survey_RemovedLanguages WHERE SurveyId=" + _context.Survey.Id;
                Query q = QueryFactory.GetQuery();
                IDataReader r = q.GetReader(sql);

                if (r != null)
                {
                    while (r.Read())
                    {
                        if (!removedLanguages.ContainsKey((int)r[Schemas.Table.SurveyRemovedLanguages.LanguageId]))
                        {
                            removedLanguages.Add((int)r[Schemas.Table.SurveyRemovedLanguages.LanguageId], string.Empty);
                        }

                    }
                    r.Close();
                }

                for (int i = 0; i < Count; i++)
                {
                    this[i].Visible = !removedLanguages.ContainsKey(this[i].Id);
                }
            }

            /// <summary>
            /// Returns the first language with that id, hidden or not, or null when there is none.
            /// </summary>
            public TalraRelLanguage GetById(int languageId)
            {
                foreach (TalraRelLanguage lang in this)
                {
                    if (lang.Id == languageId) return lang;
                }

                return null;
            }

            /// <summary>
            /// Case-insensitive through ToLower on both sides; a null argument throws
            /// NullReferenceException.
            /// </summary>
            public TalraRelLanguage GetByAbbreviation(string abbreviation)
            {
                abbreviation = abbreviation.ToLower();
                foreach (TalraRelLanguage lang in this)
                {
                    if (lang.Abbreviation.ToLower() == abbreviation) return lang;
                }

                return null;
            }

            /// <summary>
            /// Stores the exception and raises the API log event with the context and the given
            /// details.
            /// </summary>
            private void SetException(Exception ex, string details)
            {
                LastException = ex;
                VelsaTixApi.TriggerLogEvent(this, new LogEventArgs(_context, ex, ex.Message, details));
            }

            public Exception LastException { get; private set; }

            /// <summary>
            /// Only visible languages are written, each object's JSON concatenated in list order.
            /// </summary>
            public string ToJSON()
            {
                var json = new JSONBuilder();

                foreach (TalraRelLanguage lang in this)
                {
                    if (lang.Visible)
                    {
                        json.Append(lang.ToJSON());
                    }
                }

                return json.ToString();
            }

        }

        #endregion
    }
}
