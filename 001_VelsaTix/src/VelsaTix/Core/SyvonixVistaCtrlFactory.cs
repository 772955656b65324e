/*
 * Creates wrappers around the native analysis control and connects each one to a server chosen
 * from a base server and its mirrors. GetForContext picks a per-session server in this order: one
 * the session already favours, then the one its latest report activity row names, then an idle
 * server, then the least loaded server of the last four hours. Init is tried on that server, and
 * on the not-ready code the mirrors are tried in order. The server that succeeded is cached per
 * session id in a static dictionary that a timer purges after expiry, but only once
 * InitLoadBalancing has started that timer. The wrapper forwards every member to the native
 * control, and its Atomic methods also replay reload and load commands on the current server's
 * mirrors in a background task.
 */
#region

using System.Threading;
using VelsaTix.Core;

#endregion

#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VelsaTix.DataAccessLayer;
using VelsaTix.Exchange;
using VelsaTix.Survey;
using VelsaTix.User;
using DorreVan;
using Task = System.Threading.Tasks.Task;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

#endregion

namespace VelsaTix.Core
{
	/// <summary>
	/// Factory to create/get syvonixVistaCtrl objects
	/// </summary>
	public static class SyvonixVistaCtrlFactory
	{		
		/// <summary>
		/// Sentinel return code meaning the server socket is not ready. It is the only code that
		/// makes GetForGlobalUsage and GetForContext move on to the next mirror server.
		/// InitSyvonixVistaCtrlInServer also returns it for a server whose component is not
		/// installed, so such a server is skipped the same way.
		/// </summary>
		private const int AVSErrSocketNotReady = -100;
		/// <summary>
		/// Placeholder file path that GetForGlobalUsage gives its controls in place of a real
		/// survey name.
		/// </summary>
		private const string GlobalSurveyName = "__init__";
		/// <summary>
		/// Guards only the one-time creation of the recycle timer in InitLoadBalancing.
		/// </summary>
		private static readonly object InitLoadBalancingLock = new object();
		/// <summary>
		/// Serializes access to FavoritesAVSServersPerSession among the timer callback,
		/// GetFavoriteAVSServers and SetFavoriteAVSServers; the Dictionary itself has no locking of
		/// its own.
		/// </summary>
		private static readonly object RecycleSessionsLock = new object();
		/// <summary>
		/// Per-session cache keyed by session id. Only SetFavoriteAVSServers adds or replaces
		/// entries, and only OnRecycleSessions removes them, once their ExpiredAt has passed.
		/// </summary>
		private static readonly IDictionary<string, FavoriteAVSServers> FavoritesAVSServersPerSession = new Dictionary<string, FavoriteAVSServers>();
		/// <summary>
		/// Stays null until InitLoadBalancing runs, and while it is null SetFavoriteAVSServers
		/// stores nothing, so a session's favourite servers do not outlive a single GetForContext
		/// call.
		/// </summary>
		private static Timer _recycleSessionsTimer;

		#region Load balancing
		/// <summary>
		/// Starts the periodic purge of the session cache. Calling it more than once has no further
		/// effect, because the timer is created at most once, by double-checked locking.
		/// </summary>
		public static void InitLoadBalancing()
		{
			// Fast path that skips the lock once the timer exists.
			if (_recycleSessionsTimer != null) return;

			lock (InitLoadBalancingLock)
			{
				// Checked again inside the lock so that two threads racing past the first check
				// still create only one timer.
				if (_recycleSessionsTimer != null) return;
                
				// Init the timer which will recycle sessions every two hours and that starts in 150 milliseconds
				_recycleSessionsTimer = new Timer(OnRecycleSessions, null, 150, 7200000);
			}
		}

		/// <summary>
		/// Looking for obsolete session ids to remove
		/// </summary>
		private static void OnRecycleSessions(object state)
		{
			// Same lock as the readers and writers of the cache, so a purge never overlaps a
			// lookup or an insert.
			lock (RecycleSessionsLock)
			{
				try
				{
					// One timestamp is taken so that every entry is compared with the same
					// instant.
					var now = DateTime.Now; 

					// The expired keys are copied into a list first, because removing entries from
					// a Dictionary while enumerating its Keys would throw.
					var obsoleteSessionIds = FavoritesAVSServersPerSession.Keys
						.Where(sessionId =>  now >= FavoritesAVSServersPerSession[sessionId].ExpiredAt)
						.ToList();

					foreach (var sessionId in obsoleteSessionIds)
					{
						// Removing an entry only drops the cache reference; a FavoriteAVSServers
						// object already handed to GetForContext keeps working and may be stored
						// again by SetFavoriteAVSServers.
						FavoritesAVSServersPerSession.Remove(sessionId);
					}
				}
				catch 
				{
					// No log if it fails
				}
			}
		}

		/// <summary>
		/// Per-session memory of the servers this session was bound to, plus the time after which
		/// OnRecycleSessions drops it. GetForContext reads it before connecting and updates it
		/// after a successful Init.
		/// </summary>
		private class FavoriteAVSServers
		{
			/// <summary>
			/// Ids of servers the session used; registering a server first removes the ids of that
			/// server's mirrors.
			/// </summary>
			private readonly IList<int> _favoriteAVSServerIds = new List<int>();
			/// <summary>
			/// Set to now plus two hours by SetFavoriteAVSServers every time the object is stored.
			/// </summary>
			public DateTime ExpiredAt { get; set; }

			/// <summary>
			/// Records the server the control actually connected to, which may be a mirror of the
			/// one that was chosen. Without a session id or a server nothing is recorded, and a
			/// duplicate id is ignored.
			/// </summary>
			public void RegisterFavoriteAVSServer(IContext context, IServer favoriteServer)
			{
				if (context == null || string.IsNullOrWhiteSpace(context.SessionId) || favoriteServer == null)
				{
					// Without a session id SetFavoriteAVSServers would not cache the object
					// anyway.
					return;
				}

				// Favorite AVS server is already register
				if (_favoriteAVSServerIds.Contains(favoriteServer.Id))
				{
					return;
				}

				// Remove old mirrored AVS Servers
				var mirrorServers = favoriteServer.GetMirroringServers();
				// Example: favourites [3]; server 5, whose mirrors are 3 and 7, is registered. Id
				// 3 is removed and 5 is added, leaving [5].
				foreach (var server in mirrorServers)
				{
					_favoriteAVSServerIds.Remove(server.Id);
				}

				// Appended last, so the list holds this server and no longer holds any of its
				// mirrors.
				_favoriteAVSServerIds.Add(favoriteServer.Id);
			}

			/// <summary>
			/// Chooses the server for the context in this order: the survey's own ServerId, or the
			/// current server when that is 0; then a registered favourite among that server and its
			/// mirrors; then the server named by the session's latest activity row; then an idle
			/// server; then the one with the fewest sessions and the lowest time in the last four
			/// hours. Called from GetForContext, which has already checked the same context fields.
			/// </summary>
			public IServer GetFavoriteAVSServer(IContext context)
			{
				// The logged message names GetForContext, the method that calls this one.
				if (context == null || context.User == null || context.Survey == null || context.SurveySettings == null)
				{
					VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Context information incomplete", "In SyvonixVistaCtrlFactory.GetForContext(), cannot initialize SyvonixVistaCtrl because the context information is incomplete", EventLogEntryType.Error));
					return null;
				}

				// choose between default server and favorite server
				IServer avsServer = context.Survey.ServerId != 0
                    ? ServerFactory.GetServer(context, context.Survey.ServerId)
                    : ServerFactory.GetCurrentServer(context);
                
                // With no session there is no history to look up, so the base server is used as it
                // is, with no mirror balancing.
                if (string.IsNullOrWhiteSpace(context.SessionId))
                {
                    return avsServer;
                }

                // valid favorite is already register
                if (_favoriteAVSServerIds.Contains(avsServer.Id))
                {
                    // A registered base server wins, which keeps the session on the server it used
                    // before.
                    return avsServer;
                }

                // Comma-separated id list for both SQL IN clauses, starting with the base server.
                // Example: base 5 with mirrors 7 and 9 gives "5,7,9".
                var avsServerIds = avsServer.Id.ToString();
                var mirrorServers = avsServer.GetMirroringServers();

                // With no mirrors there is nothing to balance between.
                if (mirrorServers.Count == 0)
                {
                    return avsServer;
                }

                // A registered mirror wins as well, so a session that fell back to a mirror stays
                // on it.
                foreach (var mirrorServer in mirrorServers)
                {
                    avsServerIds += "," + mirrorServer.Id;

                    // valid favorite is already register
                    if (_favoriteAVSServerIds.Contains(mirrorServer.Id))
                    {
                        return mirrorServer;
                    }
                }

                // if not register, try to find an existing one group where the session has be registered
                var query = "SELECT TOP 1 " + Schemas.Table.ReportActivity.AVSServerId
                            + " FROM " + Schemas.Table.ReportActivity.TableName
                            + " WHERE " + Schemas.Table.ReportActivity.SessionId + "='" + DataAccessLayer.Query.FormatString(context.SessionId) + "'"
                            + " AND " + Schemas.Table.ReportActivity.AVSServerId + " IN (" + avsServerIds + ")"
                            + " ORDER BY " + Schemas.Table.ReportActivity.Id + " DESC";
                // The query above takes the newest activity row of this session on any server of
                // the group, with rows ordered by descending Id, so it finds the server the
                // session used last.
                var dbQuery = DataAccessLayer.QueryFactory.GetReportQuery();
                var reader = dbQuery.GetReader(query);

                // A null reader skips this step and falls through to the usage-based choice.
                if (reader != null)
                {
                    // Stays 0 when the session has no row, so the comparisons below normally fall
                    // through.
                    var existingAvsServerId = 0;

                    if (reader.Read())
                    {
                        existingAvsServerId = (int)reader[Schemas.Table.ReportActivity.AVSServerId];
                    }

                    // Closed before reader is reassigned to the second query on the same dbQuery.
                    reader.Close();

                    if (existingAvsServerId == avsServer.Id)
                    {
                        return avsServer;
                    }

                    // The recorded server may be any mirror of the group, not only the base
                    // server.
                    foreach (var mirrorServer in mirrorServers)
                    {
                        if (existingAvsServerId == mirrorServer.Id)
                        {
                            return mirrorServer;
                        }
                    }
                }

                // if still not found, search for an existing one where the usage is lowest
                int bestAvsServerId = 0;
                // Best candidate so far: the fewest distinct sessions, with ties broken by lower
                // total elapsed time. A bestAvsServerId of 0 means no row has been read yet.
                int bestAvsServerSessionNb = 0;
                double bestAvsServerTimeUsage = 0;
                // Every server of the group that has activity in the window; a server missing from
                // this list counts as unused and is preferred over any loaded one.
                var allUsedAvsServerIds = new List<int>();
                var refDate = DateTimeOffset.Now.AddHours(-4); // consider only the last four hours

                // Groups by server over the window, summing ElapsedTimeMs as TimeUsage and
                // counting distinct sessions as SessionCount; a server with no rows produces no
                // result row.
                query = "SELECT " + Schemas.Table.ReportActivity.AVSServerId + ","
                        + " SUM(" + Schemas.Table.ReportActivity.ElapsedTimeMs + ") AS TimeUsage,"
                        + " COUNT(DISTINCT(" + Schemas.Table.ReportActivity.SessionId + ")) As SessionCount"
                        + " FROM " + Schemas.Table.ReportActivity.TableName
                        + " WHERE " + Schemas.Table.ReportActivity.AVSServerId + " IN (" + avsServerIds + ")"
                        + " AND " + Schemas.Table.ReportActivity.ServerTimeCreation + " > '" + DataAccessLayer.Query.FormatDateTimeOffset(refDate) + "'"
                        + " GROUP BY " + Schemas.Table.ReportActivity.AVSServerId;
                reader = dbQuery.GetReader(query);

                if (reader != null)
                {
                    while (reader.Read())
                    {
                        // These unboxing casts need the columns to come back as exactly int for
                        // the id and SessionCount, and double for TimeUsage.
                        var currAvsServerId = (int)reader[Schemas.Table.ReportActivity.AVSServerId];
                        var currAvsServerSessionNb = (int)reader["SessionCount"];
                        var currAvsServerTimeUsage = (double)reader["TimeUsage"];
                        allUsedAvsServerIds.Add(currAvsServerId);

                        // A row is skipped unless it is the first one or strictly better. Example:
                        // best is (3 sessions, 900 ms). Row (3, 1200) is skipped, row (3, 500)
                        // replaces it, and row (2, 5000) then replaces that, because fewer
                        // sessions win whatever the time. On an exact tie the earlier row is kept.
                        if (bestAvsServerId != 0
                            && (currAvsServerSessionNb > bestAvsServerSessionNb
                            || (currAvsServerSessionNb == bestAvsServerSessionNb && currAvsServerTimeUsage >= bestAvsServerTimeUsage)))
                        {
                            continue;
                        }

                        bestAvsServerId = currAvsServerId;
                        bestAvsServerSessionNb = currAvsServerSessionNb;
                        bestAvsServerTimeUsage = currAvsServerTimeUsage;
                    }

                    reader.Close();
                }

                // If  the default AVSServer is not use yet, we chose it
                if (!allUsedAvsServerIds.Contains(avsServer.Id))
                {
                    return avsServer;
                }

                // Search best AVSServer or not used one
                IServer currBestServer = null;

                // check if the best AVSServer is the default one
                if (bestAvsServerId == avsServer.Id)
                {
                    // Only noted here; an idle mirror found in the loop below still takes
                    // priority.
                    currBestServer = avsServer;
                }

                // The first mirror with no recent activity, in the order GetMirroringServers
                // returns them, is returned before the least-loaded choice is used.
                foreach (var mirrorServer in mirrorServers)
                {
                    // if one mirrored AVSServer  is not use yet we chose it
                    if (!allUsedAvsServerIds.Contains(mirrorServer.Id))
                    {
                        return mirrorServer;
                    }

                    // check if the best AVSServer is one of mirrored AVS Server
                    if (bestAvsServerId == mirrorServer.Id)
                    {
                        // Only recorded; the loop keeps going in case a later mirror is idle.
                        currBestServer = mirrorServer;
                    }
                }

                // return the default AVS Server  by default if best one does not exist
                return currBestServer ?? avsServer;
			}
		}
		#endregion

		/// <summary>
		/// Builds a control not tied to a survey, for server-wide calls, on serverId or on the
		/// current server when serverId is 0, and falls back through that server's mirrors. Returns
		/// null on a null context or on any nonzero init result. No per-session favourite is read
		/// or stored.
		/// </summary>
		public static ISyvonixVistaCtrl GetForGlobalUsage(IContext context, int serverId = 0)
		{
			if (context == null)
			{
                VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(null, "Context information incomplete", "In SyvonixVistaCtrlFactory.GetForGlobalUsage(), cannot initialize SyvonixVistaCtrl because the context information is incomplete", EventLogEntryType.Error));
                // Returns null without creating a control.
                return null;
			}

			ISyvonixVistaCtrl ctrl = new SyvonixVistaCtrl();

			// A fixed user id is used; context.User is not consulted here, so this works without a
			// user.
			ctrl.UserId = 1;

			// Use __init__ to call some special functions of the server
			ctrl.FilePath = GlobalSurveyName;

			// Set Portfolio query ID for log purpose
			ctrl.PortfolioQueryID = context.AVSLogId;

			// Find server for UI
            var server = (serverId != 0 ? ServerFactory.GetServer(context, serverId) : ServerFactory.GetCurrentServer(context));

			// With a null server, InitSyvonixVistaCtrlInServer only calls Init, without setting
			// the address, port, timeout or CurrentServer.
			var returnValue = InitSyvonixVistaCtrlInServer(ref ctrl, server);

			if (returnValue == AVSErrSocketNotReady) 
			{
			    // No server means there are no mirrors to try; this path returns null without
			    // logging.
			    if (server == null) return null;
			    var mirrors = server.GetMirroringServers();
                // Mirrors are tried in order until one returns something other than the not-ready
                // code; any other failure ends the loop and is logged below.
                var mirrorEnum = mirrors.GetEnumerator();

                while (mirrorEnum.MoveNext() && returnValue == AVSErrSocketNotReady)
                {
                    returnValue = InitSyvonixVistaCtrlInServer(ref ctrl, mirrorEnum.Current);
                }
			}

			// Any nonzero code, including the not-ready code left after the last mirror, is logged
			// at information level and gives null.
			if (returnValue != 0)
			{
                VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Cannot initialized global SyvonixVistaCtrl", "In SyvonixVistaCtrlFactory.GetForGlobalUsage(), Cannot initialized the SyvonixVistaCtrl, the return value is " + returnValue.ToString(), EventLogEntryType.Information));
                return null;
			}
			
			// CurrentServer holds the server that accepted Init, which may be a mirror.
			return ctrl;
		}

		/// <summary>
		/// Get a SyvonixVistaCtrl to access the data of some survey for View Data option for instance
		/// </summary>
		public static ISyvonixVistaCtrl GetForSurvey(IContext context, TalraRel survey)
		{
			// Check whether a user is defined
			IUser user = (context != null && context.User != null) ? context.User :
			                 UserFactory.GetUser(context, UserType.DbDefaultUser);

			// Create a new context for that user
			var newContext = ContextFactory.CreateNewContext(user, survey);

			// The user falls back to the database default user when the context or its user is
			// null. The new context is built for the survey and then goes through the checks in
			// GetForContext.
			return GetForContext(newContext);
		}

		/// <summary>
		/// Get a SyvonixVistaCtrl to access the data of a survey given a context
		/// </summary>
		public static ISyvonixVistaCtrl GetForContext(IContext context)
		{
			// User, Survey and SurveySettings are all read below, for the user id, file path,
			// language and waves.
			if (context == null || context.User == null || context.Survey == null || context.SurveySettings == null)
			{
                VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Context information incomplete", "In SyvonixVistaCtrlFactory.GetForContext(), cannot initialize SyvonixVistaCtrl because the context information is incomplete", EventLogEntryType.Error));
                return null;
			}
			
			ISyvonixVistaCtrl ctrl = new SyvonixVistaCtrl();

			// The control works on behalf of the context's user.
			ctrl.UserId = context.User.Id;
			// The survey name is the file path that Init opens on the server.
			ctrl.FilePath = context.Survey.Name;

            // Set Portfolio query ID for log purpose
		    ctrl.PortfolioQueryID = context.AVSLogId;

            // Set specific display language
            if (context.SurveySettings.LanguageId != 0)
            {
                // A LanguageId of 0 leaves the control's own language unchanged.
                ctrl.LanguageId = context.SurveySettings.LanguageId;
            }
			
			// Either the session's cached object or a new one; a new one is kept only if
			// SetFavoriteAVSServers stores it after a successful Init.
			var favoriteAVSServers = GetFavoriteAVSServers(context);
			var avsServer = favoriteAVSServers.GetFavoriteAVSServer(context);

		    // No fallback Init is done here, unlike GetForGlobalUsage with a null server.
		    if (avsServer == null) 
		    {
		        return null;
		    }

            // Sets address, port, timeout and CurrentServer from the chosen server, then calls
            // Init.
            var returnValue = InitSyvonixVistaCtrlInServer(ref ctrl, avsServer);

			if (returnValue == AVSErrSocketNotReady) 
			{
                // Same fallback as in GetForGlobalUsage: walk the mirrors while Init keeps
                // returning the not-ready code.
                var mirrors = avsServer.GetMirroringServers();
                var mirrorEnum = mirrors.GetEnumerator();

                while (mirrorEnum.MoveNext() && returnValue == AVSErrSocketNotReady)
                {
                    returnValue = InitSyvonixVistaCtrlInServer(ref ctrl, mirrorEnum.Current);
                }
			}

			// On failure nothing is registered or cached, so the session's favourites stay as they
			// were.
			if (returnValue != 0)
			{
                VelsaTixApi.TriggerLogEvent(null, new LogEventArgs(context, "Cannot initialized SyvonixVistaCtrl for `" + context.Survey.Name + "`", "In SyvonixVistaCtrlFactory.GetForContext(), Cannot initialized the SyvonixVistaCtrl for `" + context.Survey.Name + "`, the return value is " + returnValue.ToString(), EventLogEntryType.Information));
                return null;
			}

            // Registers ctrl.CurrentServer, which is the mirror that succeeded if the fallback was
            // used, so later calls for this session return to the server that actually answered.
            favoriteAVSServers.RegisterFavoriteAVSServer(context, ctrl.CurrentServer);
            // Stores or replaces the cache entry and moves its expiry two hours ahead; this
            // happens only after a successful Init.
            SetFavoriteAVSServers(context, favoriteAVSServers);

			// Waves are set only after connecting, because GetWaveIndexes reads the wave list
			// through this same control.
			if (context.Survey.DataSource.Type == eDataSourceType.WAVE)
			{
				ctrl.Waves = GetWaveIndexes(context, ctrl);
			}

			// Init runs a second time after Waves and the other settings have been assigned, the
			// same pattern InitWaves uses when the wave indexes change.
			ctrl.Init();

			return ctrl;
		}

        /// <summary>
        /// Returns the object held in the dictionary itself, not a copy, so GetFavoriteAVSServer
        /// and RegisterFavoriteAVSServer work on the cached instance.
        /// </summary>
        private static FavoriteAVSServers GetFavoriteAVSServers(IContext context)
        {
            lock (RecycleSessionsLock)
            {
                // A blank session id or a key not in the cache gives a new, empty object.
                if (string.IsNullOrWhiteSpace(context.SessionId) || !FavoritesAVSServersPerSession.ContainsKey(context.SessionId))
                {
                    return new FavoriteAVSServers();
                }

                return FavoritesAVSServersPerSession[context.SessionId];
            }
        }

        /// <summary>
        /// Every successful GetForContext call stores the entry again, so an active session's
        /// expiry keeps sliding forward by two hours.
        /// </summary>
        private static void SetFavoriteAVSServers(IContext context, FavoriteAVSServers favorite)
        {
            // No expire time: Sessions IDs won't be recycle
            if (context == null || string.IsNullOrWhiteSpace(context.SessionId) || _recycleSessionsTimer == null)
            {
                // Nothing is cached when there is no session id or when InitLoadBalancing was
                // never called.
                return;
            }

            // Example: an entry stored at 10:00 expires at 12:00 and is removed by the first purge
            // run at or after that time, unless a later call refreshes it first.
            favorite.ExpiredAt = DateTime.Now.AddHours(2);

            lock (RecycleSessionsLock)
            {
                // Replaces the entry for a session that is already cached, or adds it on first
                // use.
                if (FavoritesAVSServersPerSession.ContainsKey(context.SessionId))
                {
                    FavoritesAVSServersPerSession[context.SessionId] = favorite;
                }
                else
                {
                    FavoritesAVSServersPerSession.Add(context.SessionId, favorite);
                }
            }
        }

		/// <summary>
		/// Points the control at the server and calls Init, returning its code; every caller in the
		/// document treats 0 as success. The control passed in is configured but never replaced.
		/// </summary>
		private static int InitSyvonixVistaCtrlInServer(ref ISyvonixVistaCtrl ctrl, IServer server)
		{
			if (server == null)
			{
				// Init runs with whatever address and port the control already has, and
				// CurrentServer is left as it was.
				return ctrl.Init();
			}

			// If AVSserver is not set up, the InitSyvonixVistaCtrlInObjectProperties() will make it crash we do not want a crash
			if (server.SyvonixVistaServer.LoadingMode == eComponentLoadingMode.NotInstalled)
			{
				// Returns the not-ready code without calling Init, so callers move on to the next
				// mirror.
				return AVSErrSocketNotReady;
			}

			// These are written before Init so that it connects to this server. While mirrors are
			// tried, the same control is overwritten on each attempt.
			ctrl.TimeOutDuration = server.SyvonixVistaServer.Timeout;
			// An empty IPAddress falls back to the loopback address.
			ctrl.IPAddress 		 = server.IPAddress != String.Empty ? server.IPAddress : "127.0.0.1";
			// A port of 0 is treated as unset and falls back to 505.
			ctrl.ServerPort 	 = server.SyvonixVistaServer.Port != 0 ? server.SyvonixVistaServer.Port : 505;
		    // Set on the wrapper so that callers learn which server accepted Init, and so the
		    // Atomic methods know whose mirrors to replicate to.
		    ctrl.CurrentServer   = server;

			return ctrl.Init();
		}

		/// <summary>
		/// Generate the waveindexes for the given context
		///   Take AllowedWaveIds and Waveids of the Context to determine the indexes
		///   Convert the wave id to wave index
		///   do nothing if no wave is allowed
		/// </summary>
		/// <param name="context">The context</param>
		/// <param name="syvonixVistaCtrl"></param>
		/// <returns>string contains list of index of wave</returns>
		private static string GetWaveIndexes(IContext context, ISyvonixVistaCtrl syvonixVistaCtrl)
		{
			// The wave list comes from the control that is already connected, so the Order values
			// are the ones that server uses.
			var waves = WaveFactory.GetCollectionFromSyvonixVistaCtrl(syvonixVistaCtrl);
			var waveEnumerator = waves.GetEnumerator();
			// Key is the wave id as an invariant-culture string, so it matches the ids split from
			// the settings strings; value is the wave's Order. A duplicate id would make
			// Hashtable.Add throw.
			var ht = new Hashtable();

			// Create a sorted hashtable where key is Id of wave and value is its index
			while (waveEnumerator.MoveNext())
			{
			    ht.Add(waveEnumerator.Current.Id.ToString(CultureInfo.InvariantCulture), waveEnumerator.Current.Order);
			}

			// Take the allowed waveIds/ waveIds selected for this group
			string waveIds;
            // Priority: PortfolioLink default waves when authenticated by PortfolioLink and the
            // list is non-empty, then the allowed waves when nothing is selected, then the
            // selected waves.
            if (context.Authentication == AuthenticationType.PortfolioLink &&
                context.PortfolioLink != null && context.PortfolioLink.WavesEntity != null
                && context.PortfolioLink.WavesEntity.DefaultIds.Count > 0)
            {
                // If there is a PortfolioLink and it contains a valid list of waves, get `default waves` from EncodingInput 
                waveIds = string.Empty;
                // Joins the ids with ';'. Example: DefaultIds 4 and 9 give "4;9".
                foreach (var defaultWaveId in context.PortfolioLink.WavesEntity.DefaultIds)
                {
                    if (waveIds != string.Empty) waveIds += ";";
                    waveIds += defaultWaveId.ToString();
                }
            }
		    else if (context.SurveySettings.WaveIds == string.Empty
					 && context.SurveySettings.AllowedWaveIds != string.Empty)
			{
				// Take the `allowed waves` in priority if user did not selected any wave
				waveIds = context.SurveySettings.AllowedWaveIds;
			}
			else
			{
				// Take the `selected waves`
				waveIds = context.SurveySettings.WaveIds;
			}

            // With no wave ids the result is an empty string, which GetForContext assigns to
            // ctrl.Waves.
            if (string.IsNullOrEmpty(waveIds)) return string.Empty;
			
            // Ids are ';'-separated, the same format the PortfolioLink branch builds.
            var splitted = waveIds.Split(';');
			var waveIndexes = string.Empty;
			
			// Use hashtable to map Ids (from web) to indexes (specific of an AVSServer)
            foreach (var id in splitted.Where(strId => strId != string.Empty).Where(ht.ContainsKey))
            {
                // Empty parts and ids this server does not know are dropped, and the order of the
                // ids is kept. Example: "4;;9;12" with the map {4→0, 9→1} gives "0;1".
                if (waveIndexes != string.Empty) waveIndexes += ";";
                waveIndexes += ht[id].ToString();
            }

			// return the wave indexes
			return (waveIndexes);
		}

        #region Classes / Inner Class
        /// <summary>
        /// Wrapper of the native control which replicates atomic commands on the mirroring servers asynchronously.
        /// </summary>
        private class SyvonixVistaCtrl : ISyvonixVistaCtrl, Analyse
        {
            /// <summary>
            /// Each wrapper creates its own native instance; each AtomicCommand also creates one of
            /// these wrappers for its replays.
            /// </summary>
            public SyvonixVistaCtrl()
            {
                NativeControl = new Analyse();
            }

            /// <summary>
            /// The private setter means only Destroy replaces it, with null.
            /// </summary>
            public Analyse NativeControl { get; private set; }

            /// <summary>
            /// Returns the native code unchanged; the factory treats 0 as success and -100 as not
            /// ready.
            /// </summary>
            public short Init()
            {
                return NativeControl.Init();
            }

            /// <summary>
            /// From here to Destroy, members forward to NativeControl unchanged, including out
            /// parameters and return codes; only CurrentServer is held by the wrapper itself.
            /// </summary>
            public short CreateXMLBranch(object nNode, object nShowBranch, object isResponse, string strFilePath)
            {
                return NativeControl.CreateXMLBranch(nNode, nShowBranch, isResponse, strFilePath);
            }

            public void GetQuestionList(out object nQuestionCount, out object arrNames, out object arrIndents, out object arrTypes)
            {
                NativeControl.GetQuestionList(out nQuestionCount, out arrNames, out arrIndents, out arrTypes);
            }

            public void GetResponseList(object nQuestion, out object nResponseCount, out object arrNames, out object arrCounts, out object arrCodes)
            {
                NativeControl.GetResponseList(nQuestion, out nResponseCount, out arrNames, out arrCounts, out arrCodes);

            }

            public void GetResponseListWithoutCount(object nQuestion, out object nResponseCount, out object arrNames, out object arrCodes)
            {
                NativeControl.GetResponseListWithoutCount(nQuestion, out nResponseCount, out arrNames, out arrCodes);
            }

            public void GetSubPopulationList(out object count, out object arrCodes, out object arrNames, out object arrCreatedBy)
            {
                NativeControl.GetSubPopulationList(out count, out arrCodes, out arrNames, out arrCreatedBy);
            }

            public void GetWeightingList(out object pnCount, out object parrCodes, out object parrNames)
            {
                NativeControl.GetWeightingList(out pnCount, out parrCodes, out parrNames);
            }

            public short DoFlatCounts(object nQuestion, object nResponseCount, object arrResponses, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults, out object arrBase)
            {
                return NativeControl.DoFlatCounts(nQuestion, nResponseCount, arrResponses, nLevel, nCodeChamp, nCodeRedressement, out arrResults, out arrBase);
            }

            public void GetKeyFromQuestion(object nQuestion, out object strKey)
            {
                NativeControl.GetKeyFromQuestion(nQuestion, out strKey);
            }

            public void GetQuestionFromKey(object strKey, out object nQuestion)
            {
                NativeControl.GetQuestionFromKey(strKey, out nQuestion);
            }

            public short DoCrossCounts(object nQuestionLig, object nResponseCountLig, object arrResponsesLig, object nQuestionCol, object nResponseCountCol, object arrResponsesCol, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults, out object arrBase)
            {
                return NativeControl.DoCrossCounts(nQuestionLig, nResponseCountLig, arrResponsesLig, nQuestionCol, nResponseCountCol, arrResponsesCol, nLevel, nCodeChamp, nCodeRedressement, out arrResults, out arrBase);
            }

            public short DoCrossProfile(object arrProfileLig, object arrProfileCol, object arrCalculations, object arrCalculationNames, object nTotalType, object nMergeType, object nLevel, object nCodeChamp, object nCodeRedressement, out object nLines, out object nColumns, out object arrTable, out object arrLigSpan, out object arrColSpan, out object arrCellType)
            {
                return NativeControl.DoCrossProfile(arrProfileLig, arrProfileCol, arrCalculations, arrCalculationNames, nTotalType, nMergeType, nLevel, nCodeChamp, nCodeRedressement, out nLines, out nColumns, out arrTable, out arrLigSpan, out arrColSpan, out arrCellType);
            }

            public void FindString(object strString, object nWhere, object isExactMatch, object isCaseSensitive, object nIn, object nQuestionClass, object nVersion, out object arrQuestions)
            {
                NativeControl.FindString(strString, nWhere, isExactMatch, isCaseSensitive, nIn, nQuestionClass, nVersion, out arrQuestions);
            }

            public int SaveSubPopulation(SubPopulation iPop)
            {
                return NativeControl.SaveSubPopulation(iPop);
            }

            public short ReadSubPopulation(object nCode, out SubPopulation iiPop)
            {
                return NativeControl.ReadSubPopulation(nCode, out iiPop);
            }

            public string GetQuestionCaption(object nQuestion)
            {
                return NativeControl.GetQuestionCaption(nQuestion);
            }

            public short DeleteSubPopulation(object nCode)
            {
                return NativeControl.DeleteSubPopulation(nCode);
            }

            public short DoStats(object nQuestion, object nLevel, object nCodeChamp, object nCodeRedressement, out object arrResults)
            {
                return NativeControl.DoStats(nQuestion, nLevel, nCodeChamp, nCodeRedressement, out arrResults);
            }

            public void GetMRUQuestions(out object arrQuestions)
            {
                NativeControl.GetMRUQuestions(out arrQuestions);
            }

            public short GetQuestionInformation(object varQuestion, out object varCaption, out object varIndent, out object varType)
            {
                return NativeControl.GetQuestionInformation(varQuestion, out varCaption, out varIndent, out varType);
            }

            public void GetPackageContent(object nPackageId, out object arrQuestionList, out object arrCaptions, out object arrIndents, out object arrTypes)
            {
                NativeControl.GetPackageContent(nPackageId, out arrQuestionList, out arrCaptions, out arrIndents, out arrTypes);
            }

            public void VerifyScript(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength)
            {
                NativeControl.VerifyScript(strScript, out nResultType, out nErrorCode, out nErrorStart, out nErrorLength);
            }

            public void RunScript(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength, out object arrResult)
            {
                NativeControl.RunScript(strScript, out nResultType, out nErrorCode, out nErrorStart, out nErrorLength, out arrResult);
            }

            public void GetQuestionClassList(out object nCount, out object arrIds, out object arrNames)
            {
                NativeControl.GetQuestionClassList(out nCount, out arrIds, out arrNames);
            }

            public void GetVersionList(out object nCount, out object arrIds, out object arrLongCaptions, out object arrShortCaptions)
            {
                NativeControl.GetVersionList(out nCount, out arrIds, out arrLongCaptions, out arrShortCaptions);
            }

            public short DoTable(object arrProfileLig, object arrProfileCol, object arrProfileEdge, object arrCalculations, object arrCalculationNames, object nBrushingCalculation, object nTotalType, object nMergeType, object nLevel, object nCodeChamp, object nCodeRedressement, out object nLines, out object nColumns, out object arrTable, out object arrBrushingTable, out object arrLigSpan, out object arrColSpan, out object arrCellType)
            {
                return NativeControl.DoTable(arrProfileLig, arrProfileCol, arrProfileEdge, arrCalculations, arrCalculationNames, nBrushingCalculation, nTotalType, nMergeType, nLevel, nCodeChamp, nCodeRedressement, out nLines, out nColumns, out arrTable, out arrBrushingTable, out arrLigSpan, out arrColSpan, out arrCellType);
            }

            public int SaveProfile(object nId, object strName, object arrProfile, object nApplyTo)
            {
                return NativeControl.SaveProfile(nId, strName, arrProfile, nApplyTo);
            }

            public void GetProfileList(out object count, out object arrCodes, out object arrNames, out object arrCreatedBy)
            {
                NativeControl.GetProfileList(out count, out arrCodes, out arrNames, out arrCreatedBy);
            }

            public short ReadProfile(object nCode, out object strName, out object arrProfile, out object nApplyTo, out object nUserId)
            {
                return NativeControl.ReadProfile(nCode, out strName, out arrProfile, out nApplyTo, out nUserId);
            }

            public short DeleteProfile(object nCode)
            {
                return NativeControl.DeleteProfile(nCode);
            }

            public void GetDevelopedQuestions(object nQuestion, object nTargetLevel, out object arrQuestions)
            {
                NativeControl.GetDevelopedQuestions(nQuestion, nTargetLevel, out arrQuestions);
            }

            public short ReloadAllSurveys()
            {
                return NativeControl.ReloadAllSurveys();
            }

            public short ReloadCurrentSurvey()
            {
                return NativeControl.ReloadCurrentSurvey();
            }

            public short ReloadUserInformation()
            {
                return NativeControl.ReloadUserInformation();
            }

            public short DoTables(CrossTabDef iDef, out object arrTables)
            {
                return NativeControl.DoTables(iDef, out arrTables);
            }

            public void GetLevelList(out object nLevelCount, out object arrNames, out object arrIndents)
            {
                NativeControl.GetLevelList(out nLevelCount, out arrNames, out arrIndents);
            }

            public int GetQuestionLevel(object nQuestion)
            {
                return NativeControl.GetQuestionLevel(nQuestion);
            }

            public void GetCalculatedQuestionList(out object nCount, out object arrCodes, out object arrIndices, out object arrNames, out object arrCreatedBy)
            {
                NativeControl.GetCalculatedQuestionList(out nCount, out arrCodes, out arrIndices, out arrNames, out arrCreatedBy);
            }

            public int SaveCalculatedQuestion(CalculatedQuestion iQuestion)
            {
                return NativeControl.SaveCalculatedQuestion(iQuestion);
            }

            public short ReadCalculatedQuestion(object nCode, out CalculatedQuestion iiQuestion)
            {
                return NativeControl.ReadCalculatedQuestion(nCode, out iiQuestion);
            }

            public short DeleteCalculatedQuestion(object nCode)
            {
                return NativeControl.DeleteCalculatedQuestion(nCode);
            }

            public int CreateTemporarySubPopulation(SubPopulation iPop)
            {
                return NativeControl.CreateTemporarySubPopulation(iPop);
            }

            public short LoadNewSurvey(int nSurveyId)
            {
                return NativeControl.LoadNewSurvey(nSurveyId);
            }

            public short GetOpenResponses(object nQuestion, object nLevel, out object responseCount, out object arrResponses)
            {
                return NativeControl.GetOpenResponses(nQuestion, nLevel, out responseCount, out arrResponses);
            }

            public short GetClosedResponses(object nQuestion, object nLevel, out object pnLines, out object pnColumns, out object arrResponses)
            {
                return NativeControl.GetClosedResponses(nQuestion, nLevel, out pnLines, out pnColumns, out arrResponses);
            }

            public short GetNumericResponses(object nQuestion, object nLevel, out object pnLines, out object arrResponses)
            {
                return NativeControl.GetNumericResponses(nQuestion, nLevel, out pnLines, out arrResponses);
            }

            public void RunScriptCount(object strScript, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength, out object arrResult)
            {
                NativeControl.RunScriptCount(strScript, out nResultType, out nErrorCode, out nErrorStart, out nErrorLength, out arrResult);
            }

            public string GetQuestionShortcut(object nQuestion)
            {
                return NativeControl.GetQuestionShortcut(nQuestion);
            }

            public void VerifyResponseScript(object strScript, object nQuestion, out object nErrorCode, out object nErrorStart, out object nErrorLength)
            {
                NativeControl.VerifyResponseScript(strScript, nQuestion, out nErrorCode, out nErrorStart, out nErrorLength);
            }

            public void GetWaveList(out object nCount, out object arrIds, out object arrNames, out object arrStarts, out object arrEnds, out object arrMidpoints, out object arrInterviews)
            {
                NativeControl.GetWaveList(out nCount, out arrIds, out arrNames, out arrStarts, out arrEnds, out arrMidpoints, out arrInterviews);
            }

            public short GetQuestionCaptions(object nQuestion, out string strShorcut, out string strLongCaption, out string strShortCaption)
            {
                return NativeControl.GetQuestionCaptions(nQuestion, out strShorcut, out strLongCaption, out strShortCaption);
            }

            /// <summary>
            /// Holds the survey name for per-context controls and the placeholder name for global
            /// ones, and AtomicCommand copies it to its replay control.
            /// </summary>
            public string FilePath
            {
                get { return NativeControl.FilePath; }
                set { NativeControl.FilePath = value; }
            }

            public string XMLPath
            {
                get { return NativeControl.XMLPath; }
                set { NativeControl.XMLPath = value; }
            }

            public short UseCompletedDataOnly
            {
                get { return NativeControl.UseCompletedDataOnly; }
                set { NativeControl.UseCompletedDataOnly = value; }
            }

            public string LastError
            {
                get { return NativeControl.LastError; }
            }

            public short CaptionType
            {
                get { return NativeControl.CaptionType; }
                set { NativeControl.CaptionType = value; }
            }

            /// <summary>
            /// AtomicCommand copies it too, so replays run as the same user.
            /// </summary>
            public int UserId
            {
                get { return NativeControl.UserId; }
                set { NativeControl.UserId = value; }
            }

            public string DataDirectory
            {
                get { return NativeControl.DataDirectory; }
                set { NativeControl.DataDirectory = value; }
            }

            public int IsShowNR
            {
                get { return NativeControl.IsShowNR; }
                set { NativeControl.IsShowNR = value; }
            }

            public int IsShowNA
            {
                get { return NativeControl.IsShowNA; }
                set { NativeControl.IsShowNA = value; }
            }

            public int PackageId
            {
                get { return NativeControl.PackageId; }
                set { NativeControl.PackageId = value; }
            }

            /// <summary>
            /// Written by InitSyvonixVistaCtrlInServer before each Init; AtomicCommand does not
            /// copy it, and each mirror sets its own.
            /// </summary>
            public string IPAddress
            {
                get { return NativeControl.IPAddress; }
                set { NativeControl.IPAddress = value; }
            }

            public int TimeOutDuration
            {
                get { return NativeControl.TimeOutDuration; }
                set { NativeControl.TimeOutDuration = value; }
            }

            /// <summary>
            /// Holds ';'-separated wave indexes from GetWaveIndexes or InitWaves; AtomicCommand
            /// does not copy it.
            /// </summary>
            public string Waves
            {
                get { return NativeControl.Waves; }
                set { NativeControl.Waves = value; }
            }

            public void GetLanguageList(out object nCount, out object arrIds, out object arrNames, out object arrAbbs)
            {
                NativeControl.GetLanguageList(out nCount, out arrIds, out arrNames, out arrAbbs);
            }

            /// <summary>
            /// InitLanguage compares against this value to decide whether Init must run again.
            /// </summary>
            public int LanguageId
            {
                get { return NativeControl.LanguageId; }
                set { NativeControl.LanguageId = value; }
            }

            public int ServerPort
            {
                get { return NativeControl.ServerPort; }
                set { NativeControl.ServerPort = value; }
            }

            /// <summary>
            /// Both factory methods copy it from context.AVSLogId.
            /// </summary>
            public int PortfolioQueryID
            {
                get { return NativeControl.PortfolioQueryID; }
                set { NativeControl.PortfolioQueryID = value; }
            }

            public short GetWeights(object varLevel, object varPopulationId, object varWeightingId, out object pvarWeights)
            {
                return NativeControl.GetWeights(varLevel, varPopulationId, varWeightingId, out pvarWeights);
            }

            public short GetQuestionModalities(object nQuestion, out object arrModalities)
            {
                return NativeControl.GetQuestionModalities(nQuestion, out arrModalities);
            }

            /// <summary>
            /// Held only by the wrapper, not by the native control. It stays null until
            /// InitSyvonixVistaCtrlInServer runs with a non-null server.
            /// </summary>
            public VelsaTix.Exchange.IServer CurrentServer { get; set; }

            public short DoTablesFromXML(string strXml, out object arrTables)
            {
                return NativeControl.DoTablesFromXML(strXml, out arrTables);
            }

            public short UnloadSurvey(int lSurveyId)
            {
                return NativeControl.UnloadSurvey(lSurveyId);
            }

            public short ReloadSubPopulation(int lSurveyId, SubPopulation iPop)
            {
                return NativeControl.ReloadSubPopulation(lSurveyId, iPop);
            }

            public short ReloadCalculatedQuestion(int lSurveyId, CalculatedQuestion iQuestion)
            {
                return NativeControl.ReloadCalculatedQuestion(lSurveyId, iQuestion);
            }

            public short GetQuestionIntervals(ProfileQuestion iQuestion, short nIntervalCount)
            {
                return NativeControl.GetQuestionIntervals(iQuestion, nIntervalCount);
            }

            public short GetPagedOpenResponses(object nQuestion, object nLevel, object nSubPopulationId, object nPageSize, object nPageIndex, out object totalCount, out object responseCount, out object arrResponses)
            {
                return NativeControl.GetPagedOpenResponses(nQuestion, nLevel, nSubPopulationId, nPageSize, nPageIndex, out totalCount, out responseCount, out arrResponses);
            }

            public int GetLevelID(object nLevel)
            {
                return NativeControl.GetLevelID(nLevel);
            }

            public string Scenarios
            {
                get
                {
                    return NativeControl.Scenarios;
                }
                set
                {
                    NativeControl.Scenarios = value;
                }
            }

            public int GetPagedData(object arrQuestions, int lSubPopulationId, int nLevel, int lPageSize, int lPageIndex, out object arrData)
            {
                return NativeControl.GetPagedData(arrQuestions, lSubPopulationId, nLevel, lPageSize, lPageIndex, out arrData);
            }

            public int GetPagedDataEx(object arrQuestions, int lSubPopulationId, int nLevel, int lPageSize, int lPageIndex, string strOrderBy, int lOptions, out object arrData)
            {
                return NativeControl.GetPagedDataEx(arrQuestions, lSubPopulationId, nLevel, lPageSize, lPageIndex, strOrderBy, lOptions, out arrData);
            }

            public int InvertSurvey(object nInversionType)
            {
                return NativeControl.InvertSurvey(nInversionType);
            }

            public int GetInversionDone(object nInversionId)
            {
                return NativeControl.GetInversionDone(nInversionId);
            }

            public short GetSurveyInformation(int nSurveyId, DorreVan.Survey pSurvey)
            {
                return NativeControl.GetSurveyInformation(nSurveyId, pSurvey);
            }

            public int SubPopulationID
            {
                get { return NativeControl.SubPopulationID; }
                set { NativeControl.SubPopulationID = value; }
            }

            public short ReloadSurveyData(int nSurveyId)
            {
                return NativeControl.ReloadSurveyData(nSurveyId);
            }

            public string GetKeyFromShortcut(object nQuestion)
            {
                return NativeControl.GetKeyFromShortcut(nQuestion);
            }

            public int CreateTemporarySubPopulationEx(SubPopulation iPop, object lBaseSubPopulations)
            {
                return NativeControl.CreateTemporarySubPopulationEx(iPop, lBaseSubPopulations);
            }

            public void VerifyArithmeticScript(object strScript, int nCalcCount, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength)
            {
                NativeControl.VerifyArithmeticScript(strScript, nCalcCount, out nResultType, out nErrorCode, out nErrorStart, out nErrorLength);
            }

            public void GetVisibleQuestionList(out object nQuestionCount, out object arrIndexes, out object arrNames, out object arrIndents, out object arrTypes)
            {
                NativeControl.GetVisibleQuestionList(out nQuestionCount, out arrIndexes, out arrNames, out arrIndents, out arrTypes);
            }

            public void GetVisibleResponseList(object nQuestion, out object nResponseCount, out object arrIndexes, out object arrNames, out object arrCodes)
            {
                NativeControl.GetVisibleResponseList(nQuestion, out nResponseCount, out arrIndexes, out arrNames, out arrCodes);
            }

            public int IsQuestionVisibleByUser(int nQuestion)
            {
                return NativeControl.IsQuestionVisibleByUser(nQuestion);
            }

            public void VerifyScriptByType(object strScript, object strType, out object nResultType, out object nErrorCode, out object nErrorStart, out object nErrorLength)
            {
                NativeControl.VerifyScriptByType(strScript, strType, out nResultType, out nErrorCode, out nErrorStart, out nErrorLength);
            }

            public short GetQuestion(int nQuestion, Question pQuestion)
            {
                return NativeControl.GetQuestion(nQuestion, pQuestion);
            }

            public void GetTagList(out object nCount, out object arrIds, out object arrCaptions, out object arrDescriptions)
            {
                NativeControl.GetTagList(out nCount, out arrIds, out arrCaptions, out arrDescriptions);
            }

            /// <summary>
            /// Only drops the reference; any later member call on this wrapper would throw
            /// NullReferenceException.
            /// </summary>
            public void Destroy()
            {
                NativeControl = null;
            }

            /// <summary>
            /// Fire-and-forget. One task runs the same AtomicCommand object on each mirror in turn,
            /// and its results and exceptions are never observed by the caller.
            /// </summary>
            private void ExecuteAtomicCommandAsync(AtomicCommand atomicCommand)
            {
                // Returns without scheduling anything when no server was recorded or the command
                // is NoCommand.
                if (CurrentServer == null || (atomicCommand.Command == AtomicCommandType.NoCommand)) return;

                // The mirror list is read on the caller's thread, before the task starts.
                var mirroringServiers = CurrentServer.GetMirroringServers();

                Task.Factory.StartNew(() =>
                {
                    foreach (var server in mirroringServiers)
                    {
                        // Execute returns early for a null server or a nonzero init, so that
                        // mirror is skipped and the loop continues; an exception ends the loop for
                        // the remaining mirrors.
                        atomicCommand.Execute(server);
                    }
                });
            }

            /// <summary>
            /// Pattern shared by every Atomic method: run on the current server synchronously and
            /// return its code, then replay on the mirrors in the background. The mirror results
            /// never change the returned value, and a failing local call is still replayed.
            /// </summary>
            public short ReloadAllSurveysAtomic()
            {
                var result = ReloadAllSurveys();

                // Checked here as well so that no AtomicCommand is built, since its constructor
                // creates a new native control.
                if (CurrentServer != null)
                {
                    // The command copies its settings from this control now, at creation, not when
                    // it runs.
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.ReloadAllSurveys);
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// Runs Init again only when the index string changes, and otherwise returns 0 without
            /// touching the native control. Not replicated to mirrors.
            /// </summary>
            public short InitWaves(IWaveCollection waves)
            {
                // Converts the wave collection into the same index string format that
                // NativeControl.Waves holds.
                var indexes = waves.ToIndexesForCtrl();

                if (NativeControl.Waves != indexes)
                {
                    NativeControl.Waves = indexes;
                    return NativeControl.Init();
                }

                return 0;
            }

            /// <summary>
            /// Same pattern as InitWaves for the language: Init only when the value differs,
            /// otherwise 0.
            /// </summary>
            public short InitLanguage(int languageId)
            {
                if (NativeControl.LanguageId != languageId)
                {
                    NativeControl.LanguageId = languageId;
                    return NativeControl.Init();
                }

                return 0;
            }

            /// <summary>
            /// The survey id travels in the command; Execute skips every mirror when it is 0.
            /// </summary>
            public short LoadNewSurveyAtomic(int nSurveyId)
            {
                var result = LoadNewSurvey(nSurveyId);

                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.LoadNewSurvey) { SurveyId = nSurveyId };
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// Same id rule as LoadNewSurveyAtomic.
            /// </summary>
            public short UnloadSurveyAtomic(int lSurveyId)
            {
                var result = UnloadSurvey(lSurveyId);

                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.UnloadSurvey) { SurveyId = lSurveyId };
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// Same id rule as LoadNewSurveyAtomic.
            /// </summary>
            public short ReloadSurveyDataAtomic(int nSurveyId)
            {
                var result = ReloadSurveyData(nSurveyId);

                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.ReloadSurveyData) { SurveyId = nSurveyId };
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// On the mirrors, ReloadCurrentSurvey acts on the survey named by the FilePath copied
            /// from this control.
            /// </summary>
            public short ReloadCurrentSurveyAtomic()
            {
                var result = ReloadCurrentSurvey();
                    
                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.ReloadSurvey);
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// The same SubPopulation object goes to every mirror and is read by the background
            /// task after this method returns.
            /// </summary>
            public short ReloadSubPopulationAtomic(int lSurveyId, SubPopulation iPop)
            {
                var result = ReloadSubPopulation(lSurveyId, iPop);
                    
                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.ReloadSubPopulation) { SurveyId = lSurveyId, SubPopulation = iPop };
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// The same CalculatedQuestion object is shared the same way with the background task.
            /// </summary>
            public short ReloadCalculatedQuestionAtomic(int lSurveyId, CalculatedQuestion iQuestion)
            {
                var result = ReloadCalculatedQuestion(lSurveyId, iQuestion);
                    
                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.ReloadCalculatedQuestion) { SurveyId = lSurveyId, CalculatedQuestion = iQuestion };
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }

            /// <summary>
            /// The user id copied into the command decides whose information the mirrors reload.
            /// </summary>
            public short ReloadUserInformationAtomic()
            {
                var result = ReloadUserInformation();

                if (CurrentServer != null)
                {
                    var atomicCommand = new AtomicCommand(this, AtomicCommandType.ReloadUserInfos);
                    ExecuteAtomicCommandAsync(atomicCommand);
                }

                return result;
            }
        }

        /// <summary>
        /// Selects what AtomicCommand.Execute does on each mirror; NoCommand and any unlisted value
        /// do nothing.
        /// </summary>
        private enum AtomicCommandType
        {
            NoCommand = 0,
            ReloadSurvey = 1,
            ReloadAllSurveys = 2,
            ReloadUserInfos = 3,
            ReloadSubPopulation = 4,
            ReloadCalculatedQuestion = 5,
            LoadNewSurvey = 6,
            UnloadSurvey = 7,
            ReloadSurveyData = 8
        }

        /// <summary>
        /// Carries one replicated operation and its arguments, with its own control set up like the
        /// source control. The arguments can be set from outside but are read only by Execute.
        /// </summary>
        private class AtomicCommand
        {
            /// <summary>
            /// Must stay a writable field: it is passed by ref to InitSyvonixVistaCtrlInServer, and
            /// C# disallows ref to a readonly field outside a constructor.
            /// </summary>
            private ISyvonixVistaCtrl _syvonixVistaCtrl;

            public AtomicCommandType Command { get; private set; }
            public int SurveyId { private get; set; }
            public CalculatedQuestion CalculatedQuestion { private get; set; }
            public SubPopulation SubPopulation { private get; set; }
            
            /// <summary>
            /// Copies display, data and user settings from the reference control. The address, port
            /// and timeout are set per mirror in Execute, and Waves, Scenarios, SubPopulationID,
            /// PortfolioQueryID and XMLPath are not set at all.
            /// </summary>
            public AtomicCommand(IAnalyse referenceCtrl, AtomicCommandType command)
            {
                Command = command;
                _syvonixVistaCtrl = new SyvonixVistaCtrl()
                {
                    CaptionType = referenceCtrl.CaptionType,
                    DataDirectory = referenceCtrl.DataDirectory,
                    FilePath = referenceCtrl.FilePath,
                    LanguageId = referenceCtrl.LanguageId,
                    IsShowNA = referenceCtrl.IsShowNA,
                    IsShowNR = referenceCtrl.IsShowNR,
                    PackageId = referenceCtrl.PackageId,
                    UserId = referenceCtrl.UserId,
                    UseCompletedDataOnly = referenceCtrl.UseCompletedDataOnly
                };
            }
            
            /// <summary>
            /// Connects the command's control to the given server and then runs the command. A
            /// server whose init does not return 0 is skipped without logging, and the command's
            /// own result codes are discarded.
            /// </summary>
            public void Execute(IServer server)
            {
                if (server == null) return;

                // The control is shared by every mirror of this command, and each call
                // reconfigures it for its own server.
                var returnValue = InitSyvonixVistaCtrlInServer(ref _syvonixVistaCtrl, server);

                // A nonzero code, including the not-ready code for a server whose component is not
                // installed, skips this mirror.
                if (returnValue != 0) return;

                switch (Command)
                {
                    case AtomicCommandType.ReloadAllSurveys:
                        _syvonixVistaCtrl.ReloadAllSurveys();
                        break;

                    case AtomicCommandType.LoadNewSurvey:
                        // Commands that need a survey id do nothing when it is 0, its default when
                        // the initializer did not set it.
                        if (SurveyId == 0) return;
                        _syvonixVistaCtrl.LoadNewSurvey(SurveyId);
                        break;

                    case AtomicCommandType.UnloadSurvey:
                        if (SurveyId == 0) return;
                        _syvonixVistaCtrl.UnloadSurvey(SurveyId);
                        break;

                    case AtomicCommandType.ReloadSurvey:
                        _syvonixVistaCtrl.ReloadCurrentSurvey();
                        break;

                    case AtomicCommandType.ReloadSurveyData:
                        if (SurveyId == 0) return;
                        _syvonixVistaCtrl.ReloadSurveyData(SurveyId);
                        break;

                    case AtomicCommandType.ReloadUserInfos:
                        _syvonixVistaCtrl.ReloadUserInformation();
                        break;

                    case AtomicCommandType.ReloadSubPopulation:
                        // Both the survey id and the object are required, otherwise this mirror is
                        // skipped.
                        if (SurveyId == 0 || SubPopulation == null) return;
                        _syvonixVistaCtrl.ReloadSubPopulation(SurveyId, SubPopulation);
                        break;

                    case AtomicCommandType.ReloadCalculatedQuestion:
                        if (SurveyId == 0 || CalculatedQuestion == null) return;
                        _syvonixVistaCtrl.ReloadCalculatedQuestion(SurveyId, CalculatedQuestion);
                        break;

                    // NoCommand and any unlisted value fall through here and do nothing.
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
