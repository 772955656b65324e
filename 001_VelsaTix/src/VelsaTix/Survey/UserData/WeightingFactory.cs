/*
 * Creates and loads survey weightings, including a built-in "no weighting" entry made by
 * WeightingDefault rather than read from a table. GetCollection builds the choice list: the
 * survey's non-deleted weightings, limited to the ids in the survey settings' AllowedWeightingIds
 * when that text holds any, with the no-weighting entry first when the setting is empty or lists
 * -1. GetCollectionFromSurveyFile instead asks a remote service for the weightings in the survey
 * file and returns unsaved Weighting objects. Saving a Weighting reuses the Id of an existing row
 * with the same survey-file id and survey.
 */
using System;
using System.Data;
using System.Linq;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using static VelsaTix.DataAccessLayer.Schemas.Table;
using VelsaTix.Exceptions;
using VelsaTix.Exchange;
using Converter = MelveZo.Converter;
using HashList = MelveZo.HashList;
using Schemas = VelsaTix.DataAccessLayer.Schemas;

namespace VelsaTix.Survey.UserData
{
    /// <summary>
    /// Represents a <see cref="Weighting"/> class factory.
    /// </summary>
    public sealed class WeightingFactory
    {
        /// <summary>
        /// Id given to the built-in no-weighting entry; the text -1 in AllowedWeightingIds is also
        /// what adds that entry to a collection.
        /// </summary>
        public const int NoWeightingId = -1;
        #region Constructor

        public WeightingFactory()
        {
        }

        #endregion

        #region Static methods

        public static IWeighting GetNoWeighting(IContext context)
        {
            return new WeightingDefault(context);
        }

        public static IWeighting GetWeighting(IContext context, int weightingId)
        {
            return new Weighting(context, weightingId);
        }

        public static IWeighting GetWeighting(IContext context)
        {
            return new Weighting(context);
        }

        public static IWeighting GetWeighting(IContext context, DbObjectComposite dbObject)
        {
            return new Weighting(context, dbObject);
        }

        public static IWeightingCollection GetCollection(IContext context)
        {
            return new WeightingCollection(context);
        }

	    /// <summary>
	    /// Returns the empty, unloaded collection unchanged when the context has no survey, when
	    /// the remote call answers with empty text, or when FromXml rejects the answer. Each entry
	    /// maps a survey-file weighting id (key) to a name (value): key "3" with value "Age" gives
	    /// a new unsaved Weighting with IdFromSurveyFile 3 and that name. No no-weighting entry is
	    /// added here.
	    /// </summary>
	    public static IWeightingCollection GetCollectionFromSurveyFile(IContext context)
	    {
            IWeightingCollection weightingCollection = new WeightingCollection(context,false);
            
            if (context == null || context.Survey == null) 
                return weightingCollection;

            IRemoteCall remoteCall = RemoteFactory.GetRemoteCall(context, eRemoteService.SyvonixVistaManager);
            HashList hashParms = new HashList();
            hashParms.Add("sryId",context.Survey.Id);
            IServer vistaServer = ServerFactory.GetServer(context, context.Survey.ServerId);
            string weightingCollectionXmlString = remoteCall.CallAndWaitResponse(vistaServer,
                    "GetWeightingListFromSurvey", hashParms);
            
            if (weightingCollectionXmlString==string.Empty)
                return weightingCollection;

            HashList hashList = new HashList();
	        if (!hashList.FromXml(weightingCollectionXmlString))
	            return weightingCollection;

	        for (int index = 0; index < hashList.Count; index++)
	        {
	            int weightingIdInSurveyFile = Converter.ToInt(hashList.GetKey(index));
	            string weightingName = hashList[index].ToString();

                IWeighting weighting = new Weighting(context);
                weighting.IdFromSurveyFile = weightingIdInSurveyFile;
                weighting.Name = weightingName;
                weightingCollection.Add(weighting);
	        }
            
	        return weightingCollection;

	    }
        
        /// <summary>
        /// Serializes the collection of weightings to XML.
        /// </summary>
        public static string SerializeCollectionToXml(IContext context)
        {
            // The ORDER BY passed here names Id directly, so the helper's placeholder replacement
            // changes nothing and rows come out in Id order.
            string sql = GetSQLQueryForCollection(context, "*", " ORDER BY " + Weightings.Id);
            Query query = QueryFactory.GetQuery();
            
            IDataReader reader = query.GetReader(sql);
            System.Text.StringBuilder strbResult = new System.Text.StringBuilder();
            while (reader.Read())
            {
                IDbFieldCollection fieldCollection = DbObjectFactory.GetDbFieldCollection(Weightings.InternalSchema, reader);
                strbResult.AppendLine(fieldCollection.SerializeToXml());
            }
            reader.Close();

            return strbResult.ToString();
        }

        /// <summary>
        /// Builds the SELECT for the survey's non-deleted weightings, narrowed by an Id IN filter
        /// taken from AllowedWeightingIds. Blank and non-integer parts are skipped, so "4;;x;-1;7"
        /// gives "IN (4,-1,7)". When no part parses, no filter is added and every weighting of the
        /// survey is selected.
        /// </summary>
        private static string GetSQLQueryForCollection(IContext context, string fieldsSelection = "*", string orderByClause = " ORDER BY ##fieldName##")
        {
            if (context == null || context.User == null || context.Survey == null)
                return "";

            string weightingId = string.Empty;

            if (context.SurveySettings.AllowedWeightingIds!=String.Empty )
            {
                string[] weightingIdList = context.SurveySettings.AllowedWeightingIds.Split(';');

                foreach (string tWeightingId in weightingIdList)
                {
                    if (tWeightingId == String.Empty)
                    {
                        continue;
                    }
                    int parsedWeightingId;
                    if (!int.TryParse(tWeightingId, out parsedWeightingId))
                    {
                        continue;
                    }
                    if (weightingId != String.Empty) weightingId += ",";
                    weightingId += parsedWeightingId;
                }
            }
            
            if (weightingId != "")
            {
                weightingId = " AND " + Weightings.Id + " IN (" + weightingId + ") ";
            }

            string orderByClause2 = orderByClause.Replace("##fieldName##", Weightings.Name);

            return "SELECT " + fieldsSelection + " FROM " + Weightings.TableName + " WHERE " + Weightings.SurveyId + "=" + context.Survey.Id + weightingId + " AND " + Weightings.IsDeleted + "=0" + orderByClause2;
        }

        #endregion

        #region WeightingCollection

        private sealed class WeightingCollection : BasicListBase<IWeighting>, IWeightingCollection
        {
            private readonly IContext _context;

            /// <summary>
            /// With load false the collection starts empty, as GetCollectionFromSurveyFile needs.
            /// With load true it holds the no-weighting entry followed by all non-deleted
            /// weightings of the survey, ignoring AllowedWeightingIds.
            /// </summary>
            public WeightingCollection(IContext context, bool load)
            {
                _context = context;
                if (load)
                    LoadAllWeightings();
            }

            /// <summary>
            /// Builds the list a user may choose from. Examples: AllowedWeightingIds "" gives the
            /// no-weighting entry, then all weightings; "-1;5" gives the no-weighting entry, then
            /// the row with Id 5; "5;8" gives only those rows. A context without survey settings
            /// yields an empty list.
            /// </summary>
            public WeightingCollection(IContext context)
            {
                _context = context;
                if (_context == null || _context.SurveySettings == null) return;

                string sql = GetSQLQueryForCollection(context, "*", " ORDER BY ##fieldName##");

                bool noWeighting = (_context.SurveySettings.AllowedWeightingIds == String.Empty);
                
                if (_context.SurveySettings.AllowedWeightingIds != String.Empty)
                {
                    string[] weightingIdList = context.SurveySettings.AllowedWeightingIds.Split(';');
                    
                    // Only a part whose text is exactly "-1" turns on the no-weighting entry here.
                    if (weightingIdList.Any(id => id == (-1).ToString()))
                    {
                        noWeighting = true;
                    }
                }
                
                if (noWeighting)
                    Add(new WeightingDefault(_context));

                // Empty SQL means the context lacked a user or survey; the list then holds at most
                // the no-weighting entry.
                if (sql != String.Empty)
                    InitCollection(sql);
            }

            /// <summary>
            /// The no-weighting entry is added before the context check, so even without a survey
            /// the list holds that one item.
            /// </summary>
            private void LoadAllWeightings()
            {
                Add(new WeightingDefault(_context));
                
                if (_context == null || _context.Survey == null) 
                    return;

                string sql = "SELECT * FROM " + Weightings.TableName + " WHERE " +
                             Weightings.SurveyId + "=" + _context.Survey.Id + " AND " + Weightings.IsDeleted +
                             "=0 ORDER BY " + Weightings.Name;
                InitCollection(sql);
            }

            /// <summary>
            /// Every row becomes a Weighting bound to the stored context, appended in the order the
            /// query returns them.
            /// </summary>
            private void InitCollection(string sql)
            {
                Query query = QueryFactory.GetQuery();
                IDataReader dataReader = query.GetReader(sql);
                while (dataReader.Read())
                {
                    Add(new Weighting(_context, new DbObjectComposite(_context, Weightings, dataReader)));
                }

                dataReader.Close();
            }

        	#region IJSONTransformable Members

        	/// <summary>
        	/// Appends each item's own JSON object in list order without opening an enclosing array
        	/// or object itself.
        	/// </summary>
        	public string ToJSON()
        	{
        		JSONBuilder json = new JSONBuilder();
        		foreach (IWeighting weighting in this)
        		{
        			json.Append(weighting.ToJSON());
        		}
        		return json.ToString();
        	}

        	#endregion
        }

        #endregion

        #region WeightingDefault

        /// <summary>
        /// The no-weighting choice: its Id is NoWeightingId and its label comes from the
        /// translation, or is the English text when the context or its translation is missing. Its
        /// SurveyId and IdFromSurveyFile read as 0, and setting either throws.
        /// </summary>
        private class WeightingDefault : DbObjectNullBase, IWeighting
        {
            #region Constructor

            public WeightingDefault(IContext context)
            {
                var label = !(context != null && context.Translation != null) ? "No weighting" : context.Translation["txtWeightingDefault"];
                Init(WeightingFactory.NoWeightingId, label);
            }

            #endregion

            #region IWeighting Members

            public int SurveyId
            {
                get { return 0; }
                set { throw new InvalidOperationException("Cannot set the survey of 'No weighting' item"); }
            }

            public int IdFromSurveyFile
            {
                get { return 0; }
                set { throw new InvalidOperationException("Cannot set the id of 'No weighting' item"); }
            }

        	/// <summary>
        	/// Emits the same id, name and md5 fields as Weighting.ToJSON.
        	/// </summary>
        	public string ToJSON()
        	{
        		JSONBuilder json = new JSONBuilder();
				json.OpenObject();
				json.Append("id", Id);
				json.Append("name", Name);
				json.Append("md5", GetMd5());

				json.CloseObject();
        		return json.ToString();
        	}

        	#endregion
        }

        #endregion

        #region Weighting

        /// <summary>
        /// A stored weighting row: the constructors create a new one, load one by Id, or wrap a row
        /// already read by a collection query.
        /// </summary>
        private class Weighting : DbObjectBase, IWeighting
        {
            #region Constructor

            public Weighting(IContext context)
                : base(context, Schemas.Table.Weightings)
            {
                Init();
            }

            public Weighting(IContext context, int weightingId)
                : base(context, Schemas.Table.Weightings)
            {
                Init(weightingId);
            }

            public Weighting(IContext context, DbObjectComposite dbObject)
                : base(context, Schemas.Table.Weightings)
            {
                Init(dbObject);
            }

            #endregion

            #region IWeighting Members

            public int SurveyId
            {
                get { return MyDbObject[Weightings.SurveyId].ValueAsInt; }
                set { MyDbObject[Weightings.SurveyId].Value = value; }
            }

            /// <summary>
            /// The weighting's id inside the survey file, which Save pairs with SurveyId to find an
            /// existing row.
            /// </summary>
            public int IdFromSurveyFile
            {
                get { return MyDbObject[Weightings.WeightingIdInSurveyFile].ValueAsInt; }
                set { MyDbObject[Weightings.WeightingIdInSurveyFile].Value = value; }
            }

            #endregion

            /// <summary>
            /// Refuses to save without a survey in the context. It looks for a row with this
            /// object's IdFromSurveyFile and SurveyId; when one exists, this object takes that
            /// row's Id and its deleted flag is cleared, so the save targets that row. CanSave and
            /// the database save run only after these fields are set.
            /// </summary>
            public override bool Save()
            {
                if (Context == null || Context.Survey == null)
                {
                    SetException(new CouldNotSaveIncompleteContextException(this), true);
                    return false;
                }

                string checkIfAlreadyInDbObject = "SELECT " + Weightings.Id + " FROM " +
                                        Weightings.TableName + " WHERE " + Weightings.WeightingIdInSurveyFile + "=" +
                                        IdFromSurveyFile +
                                        " AND " + Weightings.SurveyId + "=" + SurveyId;
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(checkIfAlreadyInDbObject);
                if (reader.Read())
                {
                    MyDbObject[Weightings.Id].Value = reader[Weightings.Id];
                    MyDbObject[Weightings.IsDeleted].Value = false;
                }
                reader.Close();

                // Set on every save from the context survey's data source, overwriting any
                // category already in the row.
                MyDbObject[Weightings.CategoryId].Value = Context.Survey.DataSource.Id;

                if (!CanSave())
                    return false;

                if (!MyDbObject.Save())
                {
                    SetException(MyDbObject.LastException, false);
                    return false;
                }
                return true;
            }

        	public string ToJSON()
        	{
        		JSONBuilder json = new JSONBuilder();
        		
				json.OpenObject();
				json.Append("id", Id);
				json.Append("name", Name);
				json.Append("md5", GetMd5());

				json.CloseObject();
        		return json.ToString();
        	}
        }

        #endregion
    }
}
