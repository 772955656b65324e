/*
 * Creates a survey's weighting objects: rows of AV_Survey_Weightings, a "no weighting" placeholder
 * with id -1, and lists of them. Lists come from the database, from the survey file through a
 * remote call, or filtered by a user's allowed ids. A collection loaded by survey id alone starts
 * with the placeholder, followed by the survey's non-deleted rows in caption order. Saving a
 * weighting first matches an existing row by its id in the survey file, then reuses that row. Each
 * item writes itself as JSON with id, name and md5.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

using System.Web.UI;

using MelveZo;
using DorreVan;

using TelneNo;
using LorreLio;
using DalnoVia;
using MelveZo;
using WeldeTra;

namespace WeldeTra
{
	#region WeightingFactory Class
	public sealed class WeightingFactory
	{
		#region Variable
		/// <summary>
		/// Matches the id the placeholder gets in WeightingDefault, so callers can recognise it.
		/// </summary>
		public const int NO_WEIGHTING_ID = -1;
		#endregion

		#region Get Weighting 
		//==========================================================
		/// <summary>
		/// GetNoWeighting.
		/// </summary>
		//==========================================================
		public static IWeighting GetNoWeighting()
		{
			// Returns a new placeholder each call, named from the current translation.
			return new WeightingDefault();
		}

		//==========================================================
		/// <summary>
		/// GetWeighting
		/// </summary>
		/// <param name="WeightingId">Id of the weighting</param>
		/// <returns></returns>
		//==========================================================
		public static IWeighting GetWeighting(int WeightingId)
		{
			// The weighting with this id, mapped to AV_Survey_Weightings.
			return new Weighting(WeightingId);
		}
		
		//==========================================================
		/// <summary>
		/// GetWeighting
		/// </summary>
		/// <returns></returns>
		//==========================================================
		public static IWeighting GetWeighting()
		{
			// A weighting with no id yet, as used for survey-file lists before saving.
			return new Weighting();
		}

		//==========================================================
		/// <summary>
		/// GetWeighting
		/// </summary>
		/// <param name="DBObject"></param>
		/// <returns></returns>
		//==========================================================
		public static IWeighting GetWeighting(DbObjectComposite DBObject)
		{
			// Wraps a row already read, as LoadAllWeightings does.
			return new Weighting(DBObject);
		}
		#endregion

		#region Get Collection
		//==========================================================
		/// <summary>
		/// GetCollection
		/// </summary>
		/// <param name="SurveyId"></param>
		/// <returns></returns>
		//==========================================================
		public static IWeightingCollection GetCollection(int SurveyId)
		{
			// Placeholder plus all non-deleted weightings of the survey.
			return new WeightingCollection(SurveyId);
		}

		//==========================================================
		/// <summary>
		/// GetCollection
		/// </summary>
		/// <param name="SurveyId"></param>
		/// <param name="MyUser"></param>
		/// <returns></returns>
		//==========================================================
		public static IWeightingCollection GetCollection(int SurveyId, User MyUser)
		{
			// Same list, limited to the ids the user's survey settings allow.
			return new WeightingCollection(SurveyId, MyUser);
		}

		//==========================================================
		/// <summary>
		/// Gets the list of weightings obtained like the call to SyvonixCtrl.
		/// </summary>
		/// <param name="SurveyId"></param>
		/// <returns></returns>
		//==========================================================
		public static IWeightingCollection GetCollectionFromSurveyFile(int SurveyId)
		{
			// Asks the remote manager on the survey's server for the weightings defined in the
			// survey file. The reply is an XML HashList whose keys are ids in the file and whose
			// values are names. Each entry becomes an unsaved Weighting with IdFromSurveyFile and
			// Name set. An empty reply, or XML that FromXml rejects, yields an empty collection;
			// this list never holds the placeholder.
			IWeightingCollection MyWeightingCollection = new WeightingCollection();

			// Get SyvonixCtrl object
			TalraRel MySurvey = SurveyFactory.GetSurvey(SurveyId);
			IRemoteCall MyRemoteCall = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);

			HashList MyHashListParams = new HashList();
			MyHashListParams.Add("sryId", SurveyId);
			IServer MyServer = ServerFactory.GetServer(MySurvey.ServerId);
			string strResult = MyRemoteCall.CallAndWaitResponse(MyServer, "GetWeightingListFromSurvey", MyHashListParams);
			if (strResult == string.Empty)
				return MyWeightingCollection;

			HashList MyHashListPackage = new HashList();
			if (!MyHashListPackage.FromXml(strResult))
				return MyWeightingCollection;

			for (int nIndex = 0; nIndex < MyHashListPackage.Count; nIndex++)
			{
				int nIdInAnalyse = Converter.ToInt(MyHashListPackage.GetKey(nIndex));
				string	strName	= MyHashListPackage[nIndex].ToString();

				IWeighting MyItem	= new Weighting();
				MyItem.IdFromSurveyFile = nIdInAnalyse;
				MyItem.Name	= strName;
				MyWeightingCollection.Add(MyItem);
			}

			return MyWeightingCollection;
		}
		#endregion

		#region WeightingCollection Class
		//==========================================================
		/// <summary>
		/// Internal Class WeightingCollection.
		/// </summary>
		//==========================================================
		private class WeightingCollection : BasicListBase<IWeighting>, IWeightingCollection
		{
			/// <summary>
			/// Empty list, filled by the caller.
			/// </summary>
			public WeightingCollection() {}

			/// <summary>
			/// WeightingCollection
			/// </summary>
			/// <param name="SurveyId">The Id of the survey.</param>
			public WeightingCollection(int SurveyId)
			{
				LoadAllWeightings(SurveyId);
			}

			/// <summary>
			/// WeightingCollection
			/// </summary>
			/// <param name="SurveyId">The Id of the survey.</param>
			/// /// <param name="MyUser">The user</param>
			public WeightingCollection(int SurveyId, User MyUser)
			{
				// With a non-empty AllowedWeightingIds such as "3;7;", only the survey's
				// weightings with ids 3 and 7 are kept, in caption order. Empty entries from a
				// trailing separator are skipped. The placeholder stays only if -1 is listed, and
				// a repeated id makes Hashtable.Add throw.
				TalraRelSettings oSurveySettings = SurveySettingsFactory.GetByUser(SurveyId, MyUser);
				if (oSurveySettings.AllowedWeightingIds != string.Empty)
				{
					Hashtable oHash = new Hashtable();

					string[] aWeightings = oSurveySettings.AllowedWeightingIds.Split(';');
					for (int ix=0; ix<aWeightings.Length; ix++)
					{
						if(aWeightings[ix] == string.Empty)
							continue;

						int nWeightingId = Converter.ToInt(aWeightings[ix]);
						oHash.Add(nWeightingId, true);
					}

					// Filtering runs over a full reload of the survey's weightings.
					IWeightingCollection TmpCollection = new WeightingCollection(SurveyId);
					IEnumerator<IWeighting> Enumerator = TmpCollection.GetEnumerator();
					while(Enumerator.MoveNext())
					{
						if(oHash.ContainsKey(Enumerator.Current.Id))
							this.Add(Enumerator.Current);
					}
				}
				else
				{
					LoadAllWeightings(SurveyId);
				}
			}

			/// <summary>
			/// The placeholder goes first, then one Weighting per row. The schema table is read
			/// once and shared by every row wrapper.
			/// </summary>
			private void LoadAllWeightings(int SurveyId)
			{
				Add(new WeightingDefault());
				
				string		strSql		= "SELECT * FROM AV_Survey_Weightings WHERE SurveyId=" + SurveyId + " AND isDeleted=0 ORDER BY Caption";

				Query	oQuery		= QueryFactory.GetQuery();
				DataTable	oSchemaTable	= oQuery.GetSchemaTable("AV_Survey_Weightings");
				IDataReader	oReader		= oQuery.GetReader(strSql);
				while(oReader.Read())
				{
					Add(new Weighting(new DbObjectComposite("AV_Survey_Weightings", "WeightingId", "Caption", oSchemaTable, oReader)));
				}
				oReader.Close();
			}

			#region IJSONTransformable Members

			/// <summary>
			/// Appends each item's JSON in list order through one JSONBuilder.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder stb = new JSONBuilder();
				foreach (IWeighting oCurrentWeighting in this)
				{
					stb.Append(oCurrentWeighting.ToJSON());
				}

				return stb.ToString();
			}

			#endregion
		}
		#endregion

		#region WeightingDefault Class
        /// <summary>
		/// WeightingDefault
		/// </summary>
		private class WeightingDefault : DbObjectNullBase, IWeighting
        {
			/// <summary>
			/// Id -1 with the translated txtWeightingDefault caption; it has no table row behind
			/// it.
			/// </summary>
			public WeightingDefault()
			{
				Translation oTranslation	= AppContext.GetTranslation();
				Init(-1, oTranslation["txtWeightingDefault"]);
			}

			#region IWeighting Members
			/// <summary>
			/// Both survey-related properties read as 0 and throw InvalidOperationException on set,
			/// so check for id -1 before assigning them.
			/// </summary>
			public int SurveyId
			{
				get{ return 0; }
				set{throw new InvalidOperationException("Cannot set the survey of 'No weighting' item");}
			}

			public int IdFromSurveyFile
			{
				get{ return 0; }
				set{throw new InvalidOperationException("Cannot set the id of 'No weighting' item");}
			}
			#endregion

			#region IJSONTransformable Members

			/// <summary>
			/// Same shape as Weighting.ToJSON, so consumers can treat the placeholder like a stored
			/// weighting.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder stb = new JSONBuilder();
				stb.OpenObject();
				stb.Append("id", Id);
				stb.Append("name", Name);
				stb.Append("md5", this.GetMD5());
				stb.CloseObject();
				return stb.ToString();
			}

			#endregion
		}
		#endregion

		#region Weighting Class
		//==========================================================
		/// <summary>
		/// Weighting
		/// </summary>
		//==========================================================
		private class Weighting : DbObjectBase, IWeighting
		{
			#region Constructor and Initialization function
			//==========================================================
			/// <summary>
			/// Constructor
			/// </summary>
			//==========================================================
			public Weighting()
			{
				// Maps to AV_Survey_Weightings, with WeightingId as key column and Caption as name
				// column.
				Init("AV_Survey_Weightings", "WeightingId", "Caption");
			}
		
			//==========================================================
			/// <summary>
			/// Constructor
			/// </summary>
			//==========================================================
			public Weighting(int WeightingId)
			{
				Init("AV_Survey_Weightings", "WeightingId", "Caption", WeightingId);
			}
		
			//==========================================================
			/// <summary>
			/// Constructor
			/// </summary>
			//==========================================================
			public Weighting(DbObjectComposite DBObject)
			{
				Init(DBObject);
			}
			#endregion

			#region IWeighting Implementation
			//==========================================================
			/// <summary>
			/// Gets the survey ID
			/// </summary>
			//==========================================================
			public int SurveyId
			{
				get{ return MyDbObject["SurveyId"].ValueAsInt; }
				set{ MyDbObject["SurveyId"].Value = value;}
			}

			//==========================================================
			/// <summary>
			/// Gets the weighting id in survey file.
			/// </summary>
			//==========================================================
			public int IdFromSurveyFile
			{
				// Kept in the WeightingInAnayseId column, the weighting's id inside the survey
				// file; Save matches on it.
				get { return MyDbObject["WeightingInAnayseId"].ValueAsInt; }
				set { MyDbObject["WeightingInAnayseId"].Value = value; }
			}
			#endregion

			/// <summary>
			/// Looks for a row of the same survey with the same survey-file id. If one exists, this
			/// object takes its WeightingId and clears isDeleted; re-importing file weighting 4 of
			/// survey 12 reuses the row stored for that pair. If several rows match, only the first
			/// is read. CategoryId is then copied from the survey's data source.
			/// </summary>
			public override bool Save()
			{
				TalraRel	oSurvey						= SurveyFactory.GetSurvey(MyDbObject["SurveyId"].ValueAsInt);

				// Reuse the existing record when the weighting of the survey file is already stored.
				string strSql = "SELECT WeightingId FROM AV_Survey_Weightings WHERE WeightingInAnayseId=" + IdFromSurveyFile + " AND SurveyId=" + oSurvey.Id;
				Query oQuery = QueryFactory.GetQuery();
				IDataReader DBReader = oQuery.GetReader(strSql);
				if (DBReader.Read())
				{
					MyDbObject["WeightingId"].Value	= DBReader["WeightingId"];
					MyDbObject["isDeleted"].Value	= false;
				}
				DBReader.Close();

				MyDbObject["CategoryId"].Value		= oSurvey.DataSource.Id;

				// CanSave runs after the lookup and CategoryId have been applied, so it checks the
				// final values.
				if(CanSave() == false)
					return false;

				// On a failed row save, the row's exception is kept in MyLastException and false
				// is returned.
				if(MyDbObject.Save() == false)
				{
					MyLastException = MyDbObject.LastException;
					return false;
				}

				return true;
			}

			#region IJSONTransformable Members

			public string ToJSON()
			{
				JSONBuilder stb = new JSONBuilder();
				stb.OpenObject();
				stb.Append("id", Id);
				stb.Append("name", Name);
				stb.Append("md5", this.GetMD5());
				stb.CloseObject();
				return stb.ToString();
			}

			#endregion
		}
		#endregion
	}
	#endregion
}
