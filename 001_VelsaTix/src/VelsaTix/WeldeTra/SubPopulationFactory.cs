/*
 * Manages survey sub-populations, which are named filters on interviews defined either by a script
 * or by a GUI definition of four question conditions joined by three AND/OR operators. Public
 * static methods build instances from AV_Survey_SubPopulations rows, from XML, from a remote
 * survey-file call or from an encrypted id, and return only ISubPopulation or
 * ISubPopulationCollection. Saving writes the database row and then hands the definition to the
 * survey's analysis control, which either reloads it or returns a temporary id at or below -10000.
 * SubPopulationGUIDefinition and SubPopulationGUICondition turn conditions into script text, XML
 * and the control's structure, and keep each selection both as entry codes and as 1-based response
 * positions.
 */
using System;
using System.Text;
using System.Collections;
using System.Data;
using System.Xml;
using MelveZo;
using VelsaTix.TelneNo;
using VelsaTix.LorreLio;
using VelsaTix.WeldeTra;
using VelsaTix.DalnoVia;
using VelsaTix.MelveZo;
using VelsaTix.VelreNix;
using VelsaTix.SyvonixReport;
using System.Text.RegularExpressions;
using VelsaTix.Analysis.XTab;
using VelsaTix.Analysis.UserData;
using VelsaTix.EvroZo;
using DorreVan;
using Group = LorreLio.Group;

namespace VelsaTix.WeldeTra
{
	/// <summary>
	/// Static factory whose private nested classes carry all the behaviour, so code outside this
	/// class works only through the interfaces these methods return.
	/// </summary>
	public sealed class SubPopulationFactory
	{
		public const string OBJECT_TYPE = "subpopulation";
		/// <summary>
		/// Id that SubPopulationDefault gives itself through Init; InitCollection puts that entry
		/// first in every database-backed collection.
		/// </summary>
		public const int ALL_INTERVIEWS_ID = -1;

		/// <summary>
		/// Root element that SubPopulationCollection.ToXml writes around the SubPopulation elements
		/// of its items.
		/// </summary>
		public const string XML_SUB_POPULATIONS = "SubPopulations";
		public const string XML_SUB_POPULATION = "SubPopulation";
		public const string XML_ID = "ID";
		/// <summary>
		/// Shared by GetEncryptedKey and GetFromEncryptedKey; a key produced by one only decrypts
		/// in the other while both use this same constant.
		/// </summary>
		private const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";

		#region SubPopulation Public

		/// <summary>
		/// Returns an unsaved sub-population that has its table mapping and a GUI definition built
		/// from the empty row; callers fill the fields and then call Save.
		/// </summary>
		public static ISubPopulation GetSubPopulation()
		{
		    return new SubPopulation();
		}

        /// <summary>
        /// Looks a sub-population up by caption, with the name escaped by Query.FormatString, for
        /// one survey and one owner, excluding deleted rows. Only the first matching row is read.
        /// The result is null when the reader is null, when no row matches, or when the loaded row
        /// turns out to be deleted or bound to another survey.
        /// </summary>
        public static ISubPopulation GetSubPopulationByName(int surveyId, int userId, string name)
        {
            string sqlQuery = string.Concat("SELECT * FROM AV_Survey_SubPopulations ",
                "WHERE Caption='", Query.FormatString(name), "' AND isDeleted=0 AND SurveyId=", surveyId,
                " AND UserId=", userId);
            Query query = QueryFactory.GetQuery();
            IDataReader dataReader = query.GetReader(sqlQuery);
            if (dataReader == null)
                return null;

            ISubPopulation retVal = null;
            // The schema is fetched before Read so that DbObjectComposite can map the current
            // row's columns onto its fields.
            DataTable schemaTable = query.GetSchemaTable("AV_Survey_SubPopulations");
            if (dataReader.Read())
                retVal = new SubPopulation(new DbObjectComposite("AV_Survey_SubPopulations", "SubPopulationId", "Caption", schemaTable, dataReader));
            // The reader is closed before the result checks, so it is released whether or not a
            // row was found.
            dataReader.Close();
            if (retVal == null)
                return null;

            //INFO: Check the result
            if (retVal.IsDeleted)
                return null; //forgot the temporary one
            if (retVal.SurveyId != surveyId)
                return null; //the subpopulation is not defined for this survey;

            return retVal;
        }

        /// <summary>
        /// The constructor records a failed load in LastException instead of throwing, so this
        /// turns any load failure into null and callers need only a null check.
        /// </summary>
        public static ISubPopulation GetSubPopulation(int subPopulationId)
		{
            ISubPopulation retVal = new SubPopulation(subPopulationId);
            if (retVal.LastException != null)
                return null;
            return retVal;
		}

        /// <summary>
        /// Builds a new instance on every call; its id is ALL_INTERVIEWS_ID and its caption comes
        /// from the current translation.
        /// </summary>
        public static ISubPopulation GetAllInterviews()
        {
            return new SubPopulationDefault();
        }

		public static ISubPopulation GetSubPopulation(DbObjectComposite dbObject)
		{
			return new SubPopulation(dbObject);
		}

        /// <summary>
        /// Passes loadingType on to LoadFromXml, where Dynamic keeps an existing live row unchanged
        /// and Static compares the XML with the stored definition.
        /// </summary>
        public static ISubPopulation GetSubPopulation(int surveyId, XmlNode node, ePortfolioItemLoadingType loadingType)
        {
            return new SubPopulation(surveyId, node, loadingType);
        }

        /// <summary>
        /// Imports a sub-population from a cross-tab definition. When the context asks for matching
        /// by name, an existing row with the same caption for the context's survey and user is
        /// reused; otherwise, or when no row matches, a new sub-population is created from the XML
        /// and saved.
        /// </summary>
        public static ISubPopulation GetSubPopulation(XmlNode node, IXTabDefinitionContext context, IPortfolioReport report)
        {
            if (!context.MatchSubPopulationByName)
                return new SubPopulation(node, context, report);

            XmlAttributeCollection xmlAttr = node.Attributes;
            // A missing name attribute yields the empty default, which is reported and stops the
            // import with null.
            string name = Converter.GetXmlValue(string.Empty, xmlAttr["name"]);
            if (name == string.Empty)
            {
                report.Append("Could not find the name of the sub-population");
                return null;
            }

            //Get the definition
            string sqlQuery = string.Concat("SELECT * FROM AV_Survey_SubPopulations ",
                "WHERE Caption='", Query.FormatString(name), "' AND isDeleted=0 AND SurveyId=", context.SurveyId,
                " AND UserId=", context.UserId);
            Query query = QueryFactory.GetQuery();
            IDataReader dataReader = query.GetReader(sqlQuery);
            ISubPopulation matchingSubPopulation = null;
            // Only the first row with that caption is used, even if several rows match.
            if (dataReader.Read())
            {
                DataTable schemaTable = query.GetSchemaTable("AV_Survey_SubPopulations");
                matchingSubPopulation = new SubPopulation(new DbObjectComposite("AV_Survey_SubPopulations", "SubPopulationId", "Caption", schemaTable, dataReader));
            }
            dataReader.Close();

            //INFO: If not result, could not find the best match, load from DDF
            if (matchingSubPopulation == null)
                matchingSubPopulation = new SubPopulation(node, context, report);

            return matchingSubPopulation;
        }

		#endregion
		#region SubPopulation in the survey file

		/// <summary>
		/// Asks the server that hosts the survey for one sub-population definition stored in the
		/// survey file and parses the XML reply. An empty reply or XML that cannot be parsed gives
		/// null.
		/// </summary>
		public static ISubPopulation GetSubPopulationFromSurveyFile(int surveyId, int subPopulationId)
		{
			TalraRel mySurvey = SurveyFactory.GetSurvey(surveyId);
			
			IRemoteCall rc = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
			HashList values = new HashList();
			values.Add("sryId", surveyId);
			values.Add("spId", subPopulationId);
			// The server is picked from the survey's ServerId, so the request goes to the server
			// that holds that survey.
			IServer mServer = ServerFactory.GetServer(mySurvey.ServerId);
			string xmlValue = rc.CallAndWaitResponse(mServer, "GetSubPopDefFromSurvey", values);
			if (xmlValue == string.Empty)
				return null;
			
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(xmlValue);
			}
			catch
			{
				return null;
			}
			
			// Static loading means an existing row is not simply kept: its definition is compared
			// with the XML, and it is saved as a temporary copy when they differ.
			ISubPopulation subPopulation = new SubPopulation(surveyId, (XmlNode)doc.DocumentElement, ePortfolioItemLoadingType.Static);
			return subPopulation;
		}

		#endregion
		#region SubPopulation Collection

		/// <summary>
		/// Returns an empty collection with no 'All interviews' entry, unlike the database-backed
		/// constructors.
		/// </summary>
		public static ISubPopulationCollection GetCollection()
		{
			return new SubPopulationCollection();
		}

        public static ISubPopulationCollection GetCollection(int surveyId, User myUser)
        {
            return new SubPopulationCollection(surveyId, myUser);
        }

        public static ISubPopulationCollection GetCollection(int surveyId, Group myGroup)
        {
            return new SubPopulationCollection(surveyId, myGroup);
        }

        /// <summary>
        /// Lists the sub-populations stored in the survey file through the remote call. The result
        /// has no 'All interviews' entry and stays empty when the reply is empty or the HashList
        /// cannot parse it.
        /// </summary>
        public static ISubPopulationCollection GetCollectionFromSurveyFile(int surveyId)
		{
			ISubPopulationCollection retVal = new SubPopulationCollection();
			TalraRel mySurvey = SurveyFactory.GetSurvey(surveyId);
			
			IRemoteCall rc = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
			HashList values = new HashList();
			values.Add("sryId", surveyId);
			IServer mServer = ServerFactory.GetServer(mySurvey.ServerId);
			string xmlValue = rc.CallAndWaitResponse(mServer, "GetSubPopListFromSurvey", values);
			if (xmlValue == string.Empty)
				return retVal;
			
			HashList subPopulations = new HashList();
			if (!subPopulations.FromXml(xmlValue))
				return retVal;
			
			for(int i=0; i<subPopulations.Count; i++)
			{
				// Each pair becomes an in-memory item; for example key "12" with label "Men" gives
				// SubPopulation(12, "Men"), owned by the current user and applied to questions,
				// without any database read.
				int key = Converter.ToInt(subPopulations.GetKey(i));
				string label = subPopulations[i].ToString();
				retVal.Add(new SubPopulation(key, label));
			}
			
			return retVal;
		}

		#endregion
		#region Public Utils

		[CLSCompliant(false)]
		public static string GetEncryptedKey(ISubPopulation subPopulation)
		{
			// Encrypts the id with the Rijndael engine and the class key, and URL-encodes the
			// result so that it can be placed in a URL.
			VelreNix.Cryptography.CryptographyEngine de = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Rijndael);
			// Invariant culture keeps the id text free of culture-specific formatting; id 1234 is
			// encrypted as the text "1234".
			string crypted = de.Encrypt(subPopulation.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), EncryptionKey);
			return System.Web.HttpUtility.UrlEncode(crypted);
		}

		[CLSCompliant(false)]
		public static ISubPopulation GetFromEncryptedKey(string key)
		{
			VelreNix.Cryptography.CryptographyEngine de = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.Rijndael);
			string decrypted = de.Decrypt(key, EncryptionKey);
			if (decrypted == string.Empty)
				return null;
			
			if (!MathUsefull.IsNumber(decrypted))
				return null;
			
			int id = Converter.ToInt(decrypted);
			// Loads through GetSubPopulation(int), so an id with no valid row also yields null.
			ISubPopulation subPopulation = GetSubPopulation(id);
			return subPopulation;
		}
		#endregion
		#region class SubPopulationCollection
		[Serializable()]
		private class SubPopulationCollection : BasicListBase<ISubPopulation>, ISubPopulationCollection
		{
			/// <summary>
			/// Empty list used by GetCollection() and GetCollectionFromSurveyFile.
			/// </summary>
			public SubPopulationCollection()
			{
			}

            /// <summary>
            /// Builds the list with the sharing-aware query from
            /// DbObjectCollectionBase.GetSharedSqlString for this user and survey, and also adds
            /// the matching virtual objects.
            /// </summary>
            public SubPopulationCollection(int surveyId, User user)
            {
                string sqlQuery = DbObjectCollectionBase.GetSharedSqlString(OBJECT_TYPE, "AV_Survey_SubPopulations", "SubPopulationId", "Caption", user, surveyId, false);
                InitCollection(sqlQuery, surveyId, true);
            }

            /// <summary>
            /// Builds the list with the group query restricted to this survey; virtual objects are
            /// not added on this path.
            /// </summary>
            public SubPopulationCollection(int surveyId, Group myGroup)
            {
                string sqlQuery = DbObjectCollectionBase.GetSQLString("AV_Survey_SubPopulations", "SubPopulationId", "Caption", myGroup, ",AV_Survey_SubPopulations.SurveyId", " AND AV_Survey_SubPopulations.SurveyId=" + surveyId);
                InitCollection(sqlQuery, surveyId, false);
            }

            /// <summary>
            /// Order of entries: the 'All interviews' default, then one item per database row,
            /// then, when loadVirtual is set, each virtual sub-population of the same survey.
            /// </summary>
            private void InitCollection(string sqlQuery, int surveyId, bool loadVirtual)
            {
                //Add the default
                this.Add(new SubPopulationDefault());

                Query query = QueryFactory.GetQuery();
                DataTable schemaTable = query.GetSchemaTable("AV_Survey_SubPopulations");
                // The schema is read before the reader is opened and is reused for every row.
                IDataReader dataReader = query.GetReader(sqlQuery);
                while (dataReader.Read())
                    this.Add(new SubPopulation(new DbObjectComposite("AV_Survey_SubPopulations", "SubPopulationId", "Caption", schemaTable, dataReader)));
                dataReader.Close();

                if (!loadVirtual)
                    return;

                // Virtual objects of every survey come back from the factory, so each one is
                // filtered by SurveyId here.
                IVirtualObjectCollection coll = VirtualObjectFactory.GetCollection("AV_Survey_SubPopulations");
                IEnumerator it = coll.GetEnumerator();
                while (it.MoveNext())
                {
                    if (((IVirtualObject)it.Current).SurveyId == surveyId)
                        this.Add(new SubPopulation(((IVirtualObject)it.Current).Id));
                }
            }

			#region IXmlTransformable Members

			/// <summary>
			/// Wraps each item's XML in the SubPopulations element; the default item writes an
			/// empty string, so only real sub-populations appear inside.
			/// </summary>
			public string ToXml()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<" + XML_SUB_POPULATIONS + ">");
				IEnumerator i = GetEnumerator();
				while(i.MoveNext())
					sb.Append(((ISubPopulation)i.Current).ToXml());
				sb.Append("</" + XML_SUB_POPULATIONS + ">");
				return sb.ToString();
			}

			#endregion
            #region IJSONTransformable Members

            /// <summary>
            /// Concatenates the JSON of every item through JSONBuilder; the adaptor is handed to
            /// each item, and only SubPopulation uses it to add the definition text.
            /// </summary>
            public string ToJSON(ISyvonixScriptAdapator adaptor)
            {
                JSONBuilder jSONBuilder = new JSONBuilder();
                foreach (ISubPopulation s in this)
                {
                    jSONBuilder.Append(s.ToJSON(adaptor));
                }

                return jSONBuilder.ToString();
            }

            /// <summary>
            /// Verbose output gets a script adaptor so that each item adds its definition;
            /// otherwise the adaptor stays null and the definition is left out.
            /// </summary>
            public string ToJSON(bool verbose)
            {
                ISyvonixScriptAdapator adaptor = null;
                if (verbose)
                    adaptor = SyvonixScriptAdaptorFactory.GetAdaptor();

                return this.ToJSON(adaptor);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            #endregion
        }
        #endregion
        #region class SubPopulationDefault
        /// <summary>
        /// Built-in 'All interviews' sub-population: it has fixed values and no database row, every
        /// setter throws, and save and sharing operations return false.
        /// </summary>
        [Serializable()]
		private class SubPopulationDefault : DbObjectNullBase, ISubPopulation
		{
			public SubPopulationDefault() : base()
			{
				Translation tr = AppContext.GetTranslation();
				// Init assigns id -1 and the translated caption, so the displayed name follows the
				// current language.
				this.Init(ALL_INTERVIEWS_ID, tr["txtAllInterviews"]);
			}
			#region SubPopulation Members

			/// <summary>
			/// Reports survey 0 and rejects changes, so code that sets properties on every
			/// collection item has to skip this entry.
			/// </summary>
			public int SurveyId
			{
				get { return 0; }
				set{ throw new InvalidOperationException("Cannot set the survey id of 'All interviews' item"); }
			}

			public eSubPopulationType Type
			{
				// Reports the Script type with an empty script, so ToScript yields an empty string
				// for it.
				get { return eSubPopulationType.Script; }
				set{ throw new InvalidOperationException("Cannot set the type of 'All interviews' item"); }
			}

			public string Script
			{
				get { return string.Empty; }
				set{ throw new InvalidOperationException("Cannot set the script of 'All interviews' item"); }
			}

			public string ToScript(string version)
			{
				return string.Empty;
			}

			public ISubPopulationGUIDefinition GUIDefinition
			{
				get { return null; }
				set{ throw new InvalidOperationException("Cannot set the GUI definition of 'All interviews' item"); }
			}

			public string Description
			{
                get { return string.Empty; }
				set{ throw new InvalidOperationException("Cannot set the description of 'All interviews' item"); }
			}

			/// <summary>
			/// Both Save overloads return false, so the 'All interviews' item can never be stored.
			/// </summary>
			public bool Save(eSubPopulationSaveMethod method)
			{
				return false;
			}

			public bool Save(User owner)
			{
				return false;
			}

			/// <summary>
			/// There is no script to run, so the result is null rather than a list of interviews.
			/// </summary>
			public object[] ToBooleanInterviews()
			{
				return null;
			}

			/// <summary>
			/// Returns this same instance, so a copy into another survey still reports SurveyId 0.
			/// </summary>
			public ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
			{
				//NOTE: This subpopulation is always defined, each survey has it
				return this;
			}

			/// <summary>
			/// Empty XML keeps this item out of exported definitions, so it never has to be read
			/// back from XML.
			/// </summary>
			public string ToXml()
			{
                return string.Empty;
			}

			/// <summary>
			/// Writes only id, name, description and md5; unlike SubPopulation.ToJSON it has no
			/// permission, resharing or definition keys, and the adaptor is ignored.
			/// </summary>
			public string ToJSON(ISyvonixScriptAdapator adaptor)
			{
                JSONBuilder jSONBuilder = new JSONBuilder();
                jSONBuilder.OpenObject();
                jSONBuilder.Append("id", (double)Id);
                jSONBuilder.Append("name", Name);
                jSONBuilder.Append("description", Description);
                jSONBuilder.Append("md5", this.GetMD5());
                jSONBuilder.CloseObject();

                return jSONBuilder.ToString();
			}

			/// <summary>
			/// No structure is built for the analysis control; this item is never sent to it.
			/// </summary>
			public DorreVan.SubPopulation ToAVSSubPopulation()
			{
				return null;
			}

            public string ToJSON(bool verbose)
            {
                ISyvonixScriptAdapator adaptor = null;
                if (verbose)
                    adaptor = SyvonixScriptAdaptorFactory.GetAdaptor();

                return ToJSON(adaptor);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

			#endregion

            #region IDbObjectSharing Members

            /// <summary>
            /// Returns a fresh empty sharing collection, and saving or deleting sharings returns
            /// false.
            /// </summary>
            public IUserSharingCollection GetSharings()
            {
                return UserSharingFactory.GetCollection();
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return false;
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return false;
            }

            #endregion
        }

        #endregion
        #region Class SubPopulation
        [Serializable()]
		private class SubPopulation : DbObjectBase, ISubPopulation
		{
			/// <summary>
			/// Attribute name for the caption in this class's XML; it is also the JSON key used for
			/// the name.
			/// </summary>
			public const string XML_NAME = "name";
			private const string XML_DESC = "Desc";
			private const string XML_SCRIPT = "Script";

		    /// <summary>
		    /// Ids at or below this value are temporary ids given by the analysis control and have
		    /// no database row. A value from -9999 to -1 returned by the control is an error code.
		    /// </summary>
		    private const int FirstTempSubpopulationId = -10000;
            /// <summary>
            /// GUI definition cached from MyDbObject or from XML; Save copies it back into the row
            /// before writing.
            /// </summary>
            ISubPopulationGUIDefinition m_GUIDef;
			/// <summary>
			/// Written into the Version column on every Save.
			/// </summary>
			private const int LastVersion = 53;

			#region Constructors
			/// <summary>
			/// New, unsaved object: the table mapping is set first because InitGUIDef reads the
			/// empty row.
			/// </summary>
			public SubPopulation() : base()
			{
                ObjectTypeName = OBJECT_TYPE;
			    PermissionKey = "subPopulations";
			    this.Init("AV_Survey_SubPopulations", "SubPopulationId", "Caption");
				this.InitGUIDef();
			}

			/// <summary>
			/// When the load fails, InitGUIDef is skipped and m_GUIDef stays null; the
			/// GUIDefinition getter builds it lazily if it is needed later.
			/// </summary>
			public SubPopulation(int subPopulationId)
			{
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "subPopulations";
                this.Init("AV_Survey_SubPopulations", "SubPopulationId", "Caption", subPopulationId);
				if (MyLastException != null)
					return;
				
				this.InitGUIDef();
			}

            /// <summary>
            /// Fills only the id, caption, current user and ApplyTo in memory; nothing is read from
            /// the database, and the GUI definition is built on first access.
            /// </summary>
            public SubPopulation(int id, string name)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "subPopulations";
                this.Init("AV_Survey_SubPopulations", "SubPopulationId", "Caption");
                MyDbObject["SubPopulationId"].Value = id;
                MyDbObject["Caption"].Value = name;
                MyDbObject["UserId"].Value = AppContext.GetUserId();
                MyDbObject["ApplyTo"].Value = (int)eSubPopulationApplyTo.Question;
            }

            public SubPopulation(DbObjectComposite dbObject)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "subPopulations";
                this.Init(dbObject);
            }

            /// <summary>
            /// Reads a SubPopulation element for a known survey; see LoadFromXml for how Static and
            /// Dynamic differ.
            /// </summary>
            public SubPopulation(int surveyId, XmlNode node, ePortfolioItemLoadingType loadingType)
			{
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "subPopulations";
                this.LoadFromXml(surveyId, node, loadingType);
			}

            /// <summary>
            /// Reads a SubPopulation element from a cross-tab definition; this always ends in
            /// saving a new row.
            /// </summary>
            public SubPopulation(XmlNode node, IXTabDefinitionContext context, IPortfolioReport report)
            {
                ObjectTypeName = OBJECT_TYPE;
                PermissionKey = "subPopulations";
                this.LoadFromXml(node, context, report);
            }
			#endregion

            /// <summary>
            /// Loads the definition from XML and may save it. A wrong tag sets LastException and
            /// stops. With attributes, the row named by the ID attribute is loaded and compared
            /// with the XML, and the method returns without saving when nothing changed. Otherwise
            /// the object is saved as a new temporary sub-population.
            /// </summary>
            private void LoadFromXml(int surveyId, XmlNode node, ePortfolioItemLoadingType loadingType)
			{
				// Init runs before the tag check so that MyDbObject exists even when loading stops
				// on a wrong tag.
				this.Init("AV_Survey_SubPopulations", "SubPopulationId", "Caption");

				if (node.Name != XML_SUB_POPULATION)
				{
					MyLastException = new Exception("Incorrect tag name");
					return;
				}
				MyDbObject["SurveyId"].Value = surveyId;
				
				XmlAttributeCollection xmlAttr = node.Attributes;
				if (xmlAttr != null)
				{
					// A missing ID attribute gives 0, which is then loaded as the row id.
					int id = Converter.GetXmlValue<int>(0, xmlAttr[SubPopulationFactory.XML_ID]);
                    Init("AV_Survey_SubPopulations", "SubPopulationId", "Caption", id);
                    // Loading by id replaced the row values, so the caller's survey id is written
                    // back afterwards.
                    MyDbObject["SurveyId"].Value = surveyId;
					InitGUIDef();
					
					//If the survey was not deleted, do not modify its definition
					if ((loadingType == ePortfolioItemLoadingType.Dynamic) &&
						(this.Id != 0) && (!IsDeleted))
						return;
				
					bool bModified = false;
					
					MyDbObject["SubPopulationId"].Value = id;
					// A missing name or Desc attribute leaves the value just loaded from the
					// database.
					MyDbObject["Caption"].Value = Converter.GetXmlValue<string>(this.Name, xmlAttr[XML_NAME]);
					MyDbObject["Description"].Value = Converter.GetXmlValue<string>(Description, xmlAttr[XML_DESC]);
					
					for(int i=0; i<node.ChildNodes.Count; i++)
					{
					    switch (node.ChildNodes[i].Name)
					    {
						    case XML_SCRIPT:
                                // A script is a change when the stored type is not Script or when
                                // the text differs; for example, the same text on a GUI
                                // sub-population still counts as modified.
                                if (Type == eSubPopulationType.Script && Script == node.ChildNodes[i].InnerText)
                                    break; //Nothing changes

                                bModified = true;
                                MyDbObject[XML_SCRIPT].Value = node.ChildNodes[i].InnerText;
						        Type = eSubPopulationType.Script;
						        break;
						    case SubPopulationGUIDefinition.XML_DEFINITION: //Logic
						        {
						            ISubPopulationGUIDefinition subPopulation = new SubPopulationGUIDefinition(node.ChildNodes[i], this.SurveyId);
						            // The two GUI definitions are compared by their serialized
						            // XML, so the operators, question keys, types and entry codes
						            // must all match for no change.
						            if (Type != eSubPopulationType.GUI || this.GUIDefinition.ToXml() != subPopulation.ToXml())
                                    {
                                        bModified = true;
                                        m_GUIDef = subPopulation;
                                        Type = eSubPopulationType.GUI;
                                    }
                                }
						        break;
					    	default:
					    	    break;
                        }
                    }


					// Without a change, the loaded row is kept and nothing is saved.
					if (!bModified)
						return;
				}
				
				//INFO: WA required cause of the DB schema: the key is the
				//the combination Id + OwnerId, so if your own has the okupacion but not outers
				//we need to create a new one for this user
				MyDbObject["SubPopulationId"].Value = 0;
				// A Temporary save skips the database write and stores the temporary id returned
				// by the analysis control in SubPopulationId. When the node has no attributes,
				// this saves a nearly empty definition that holds only the survey id.
				this.Save(eSubPopulationSaveMethod.Temporary);
			}
			
            /// <summary>
            /// Imports a definition from a cross-tab file into the context's survey and user and
            /// always saves it as a new row. Conditions are resolved by question shortcut, and
            /// problems are written to the report.
            /// </summary>
            private void LoadFromXml(XmlNode node, IXTabDefinitionContext context, IPortfolioReport report)
			{
				this.Init("AV_Survey_SubPopulations", "SubPopulationId", "Caption");

				if (node.Name != XML_SUB_POPULATION)
				{
					MyLastException = new Exception("Incorrect tag name");
					return;
				}
                MyDbObject["SurveyId"].Value = context.SurveyId;
				InitGUIDef();
				
				XmlAttributeCollection xmlAttr = node.Attributes;
				if (xmlAttr != null)
				{
                    // Without a name attribute the caption stays as Init left it.
                    MyDbObject["Caption"].Value = Converter.GetXmlValue<string>(this.Name, xmlAttr[XML_NAME]);
                }
                report.AppendTitle("Import sub-population " + Name);

				for(int i=0; i<node.ChildNodes.Count; i++)
				{
				    switch (node.ChildNodes[i].Name)
				    {
				    	// This loader reads the description from a Desc child element, whereas the
				    	// other loader and ToXml use a Desc attribute.
				    	case XML_DESC:
                            MyDbObject["Description"].Value = node.ChildNodes[i].InnerText;
				    	    break;
				    	case XML_SCRIPT:
                            // Only the type is set; the script text is not copied, and the report
                            // says that script definitions are not supported here.
                            Type = eSubPopulationType.Script;
                            report.Append("The sub-population '" + Name + "' defined by script is not supported.");
				    	    break;
				    	case SubPopulationGUIDefinition.XML_DEFINITION: //Logic
				    	    // Uses the Report overload, which expects child elements named
				    	    // Condition0 to Condition3 holding question shortcuts.
				    	    m_GUIDef = new SubPopulationGUIDefinition(node.ChildNodes[i], this.SurveyId, report); 
                            Type = eSubPopulationType.GUI;
				    	    break;
                    	default:
				    	    break;
                    }
                }

                // Id 0 makes Save treat the object as new, with the owner and ApplyTo taken from
                // the context.
                MyDbObject["SubPopulationId"].Value = 0;
                MyDbObject["ApplyTo"].Value = context.ApplyTo;
                MyDbObject["UserId"].Value = context.UserId;
                
				Save();
                report.Append("Creates new sub-population '" + Name + "'");
			} 

			/// <summary>
			/// Builds the GUI definition from the current row; for a saved row this resolves the
			/// stored question keys through the analysis control.
			/// </summary>
			private void InitGUIDef()
			{
				//wa, we reuse the code to obtain the sub-population definition, whatever the GUI or the scripted
				//to avoid duplicating the same code
				m_GUIDef = new SubPopulationGUIDefinition(this.MyDbObject);
			}

			#region SubPopulation Members

			/// <summary>
			/// Setting the survey also pushes it into each GUI condition; the getter creates the
			/// GUI definition first if it is still missing.
			/// </summary>
			public int SurveyId
			{
				get { return MyDbObject["SurveyId"].ValueAsInt; }
				set
				{
				    MyDbObject["SurveyId"].Value = value;
                    ((SubPopulationGUIDefinition)this.GUIDefinition).SetSurveyId(SurveyId);
				}
			}

			public eSubPopulationType Type
			{
				// Stored as an int in SubPopulationType and cast back to the enum on read.
				get { return (eSubPopulationType)MyDbObject["SubPopulationType"].ValueAsInt; }
				set{ MyDbObject["SubPopulationType"].Value = (int)value; }
			}

			public string Script
			{
				get { return MyDbObject[XML_SCRIPT].ValueAsString; }
				set{ MyDbObject[XML_SCRIPT].Value = value; }
			}

			public ISubPopulationGUIDefinition GUIDefinition
			{
				// Lazily builds the definition from the current row when none is cached yet, for
				// example after a failed load by id or with the (id, name) constructor.
				get
				{
					if (m_GUIDef == null)
						m_GUIDef = new SubPopulationGUIDefinition(MyDbObject);

					return m_GUIDef;
				}
				set{ m_GUIDef = value; }
			}

			public string Description
			{
				get { return MyDbObject["Description"].ValueAsString; }
				set{ MyDbObject["Description"].Value = value; }
			}

			/// <summary>
			/// Resets the id and sets the owner, so saving creates a separate row owned by that
			/// user and leaves the source row untouched.
			/// </summary>
			public bool Save(User owner)
			{
				MyDbObject["SubPopulationId"].Value = 0;
				MyDbObject["UserId"].Value = owner.Id;
				return Save();
			}

            /// <summary>
            /// Writes the row and then registers the definition with the analysis control. GUI
            /// conditions are first copied into the row, with question ids turned into question
            /// keys. Non-virtual users get a database write unless the method is Temporary. The
            /// definition then goes to the control as a temporary sub-population or through the
            /// replicable reload, and the returned id decides the outcome: an error, a temporary
            /// id, or success with default sharing for new rows.
            /// </summary>
            public bool Save(eSubPopulationSaveMethod method)
            {
                // Fetched once and possibly null; it is only required when a GUI condition has a
                // question or the temporary path is taken.
                IAnalyse avs = AppContext.GetSyvonixVistaCtrl(MyDbObject["SurveyId"].ValueAsInt);
                // Captured before base.Save can assign an id, so a row inserted during this call
                // is still seen as new when sharing is set.
                bool isNewObject = (Id == 0);

                if (Type == eSubPopulationType.GUI)
                {
                    MyDbObject["Logic12"].Value = (int)GUIDefinition.Logic12;
                    MyDbObject["Logic14"].Value = (int)GUIDefinition.Logic14;
                    MyDbObject["Logic34"].Value = (int)GUIDefinition.Logic34;

                    // Each of the four slots becomes QuestionIdN/TypeSelN/arrSelN columns. A slot
                    // with question id -1 stores an empty key; otherwise the control turns the id
                    // into its key, and a missing control or key aborts the save with
                    // LastException.
                    for (int i = 0; i < 4; i++)
                    {
                        int questionId = GUIDefinition[i].QuestionId;
                        string key = string.Empty;
                        if (questionId >= 0)
                        {
                            if (avs == null)
                            {
                                MyLastException = new Exception("Cannot initiliaze the SyvonixVistaCtrl");
                                return (false);
                            }

                            object r;
                            avs.GetKeyFromQuestion(questionId, out r);
                            if (r == null)
                            {
                                MyLastException = new Exception("Cannot obtain the key of question");
                                return (false);
                            }
                            key = r.ToString();
                        }
                        // Columns are 1-based, so slot 0 writes QuestionId1, TypeSel1 and arrSel1.
                        // The selection is stored as entry codes, not as positions.
                        MyDbObject[string.Format("QuestionId{0}", i+1)].Value = key;
                        MyDbObject[string.Format("TypeSel{0}", i+1)].Value = GUIDefinition[i].ConditionType;
                        MyDbObject[string.Format("arrSel{0}", i+1)].Value = GUIDefinition[i].GetEntryCodesSelection();
                    }
                }
                MyDbObject["Version"].Value = LastVersion;

                // The row's UserId decides the owner; 0 falls back to the current user.
                User user = MyDbObject["UserId"].ValueAsInt != 0 ? 
                    new User(MyDbObject["UserId"].ValueAsInt) : AppContext.GetUser();

                // Virtual users and Temporary saves never reach the database; only the analysis
                // control gets their definition.
                if (!user.IsVirtual && method != eSubPopulationSaveMethod.Temporary)
                {
                    if (Id <= FirstTempSubpopulationId && method == eSubPopulationSaveMethod.TemporaryToPermanent)
                    {
                        //INFO: User demande to save as for a subpopulation user him don't have
                        //We need to delete the temporary object on Server, then save a new permanent version
                        DeleteTemporary();
                        // The id is cleared so that base.Save inserts a new permanent row instead
                        // of updating the temporary id.
                        MyDbObject["SubPopulationId"].Value = 0;
                    }

                    // Negative ids skip the database write; a temporary id at or below -10000 then
                    // goes down the temporary path below.
                    if (Id >= 0 && !base.Save())
                        return false;
                }

                // Built after base.Save so that the structure carries the id just assigned by the
                // database.
                DorreVan.SubPopulation avsSp = this.ToAVSSubPopulation();
                int newId;
                // The temporary path is taken for virtual users, explicit Temporary saves and
                // objects whose id is still temporary.
                if (user.IsVirtual || method == eSubPopulationSaveMethod.Temporary || Id <= FirstTempSubpopulationId)
                {
                    //If we need to save the temporary one when we already have a permanent one
                    //INFO: WA required cause of the DB schema: the key is the
                    //the combination Id + OwnerId, so if your own has the okupacion but not outers
                    //we need to create a new one for this user
                    if (avs == null)
                    {
                        MyLastException = new Exception("Cannot initiliaze the SyvonixVistaCtrl");
                        return (false);
                    }
                    // Any existing id is first removed from the control, so a re-save replaces the
                    // entry instead of adding a second one.
                    if (Id != 0)
                        DeleteTemporary();
                    newId = avs.CreateTemporarySubPopulation(avsSp);
                }
                else
                {
                    IAVSReplicableCommand remoteCall = AppContext.GetAVSReplicableCommand();
                    TalraRel survey = SurveyFactory.GetSurvey(SurveyId);
                    // The permanent path goes through the replicable command for the survey, which
                    // reloads this definition and returns its id.
                    newId = remoteCall.ReloadSubPopulation(survey, avsSp);
                }
                // An id between -10000 and 0, both excluded, is an error code; for example -3
                // fails with a message holding -3 and the control's last error.
                if (newId > FirstTempSubpopulationId && newId < 0)
                {
                    MyLastException = new Exception(string.Format("Cannot save the sub-population using the SyvonixVistaCtrl, the code error is {0}. {1}", newId, avs.LastError));
                    return (false);
                }

                // A temporary id such as -10002 becomes the object's id, and the method returns
                // before any sharing is set.
                if (newId <= FirstTempSubpopulationId)
                {
                    this.MyDbObject["SubPopulationId"].Value = newId;
                    return true;
                }

                // A row inserted during this call, for example one given id 42, receives the
                // default sharing of the owner for this survey.
                if (Id > 0 && isNewObject)
                {
                    IUserSharingBaseCollection perm = UserSharingFactory.GetDefaultSharingCollection(user, SurveyId).ToCollectionBase();
                    SaveSharing(perm, SurveyId, false);
                }
                
                return (true);
            }

        	/// <summary>
        	/// Runs the definition through the analysis control and returns its result as object[].
        	/// A GUI definition is first turned into script by ToScript(), which adds no version
        	/// header. A missing control or a non-zero return code sets LastException and gives
        	/// null, and a null return code counts as success.
        	/// </summary>
        	public object[] ToBooleanInterviews()
			{
                IAnalyse avs = AppContext.GetSyvonixVistaCtrl(MyDbObject["SurveyId"].ValueAsInt);
                if (avs == null)
			    {
			        MyLastException = new Exception("Cannot initiliaze the SyvonixVistaCtrl");
			        return null;
			    }
                
                string script = this.Script;
                if (Type == eSubPopulationType.GUI)
                    script = GUIDefinition.ToScript();

			    object result; 
                object nRetcode;
                object bstrResult;
                object bstrErrorStack;
                object nErrorIndex;
                avs.RunScript(script, out bstrResult, out nRetcode, out bstrErrorStack, out nErrorIndex, out result);
			    if (nRetcode != null)
			    {
                    int err = (int)nRetcode;
			        if (err != 0)
			        {
			            MyLastException = new Exception("Cannot run the script the error code is:" + err);
			            return null;
			        }
			    }
			    return (object [])result;
			}

            /// <summary>
            /// Returns script text with a version header. A script without its header line gets one
            /// built from the given version, so version "1.1" produces a "-script -v1.1" header,
            /// then CRLF, then the script. A GUI definition always uses "1.0", whatever version is
            /// passed.
            /// </summary>
            public string ToScript(string version)
            {
                string retVal;

                if (Type == eSubPopulationType.Script)
                {
                    retVal = Script;
                    if (retVal.IndexOf("'#askiascript -", StringComparison.Ordinal) == -1)
                        retVal = string.Concat("'#askiascript -script -v", version, "\r\n", retVal);
                }
                else
                    retVal = GUIDefinition.ToScript("1.0");
                return retVal;
            }

            /// <summary>
            /// Copies this definition into the adaptor's target survey as a new sub-population and
            /// logs each step in the report. Question keys or script text are translated through
            /// the adaptor, and any failed translation stops the copy with null. A source with a
            /// negative id is saved as Temporary, all others as Implicit.
            /// </summary>
            public ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
            {
                if (adaptor.TargetSurvey == null)
                {
                    MyLastException = new Exception("The TargetSurvey in the Adaptor was not defined");
                    report.AppendTitle("Copy of the sub-population error");
                    report.Append(MyLastException.Message);
                    return null;
                }

                report.AppendTitle("Copy the sub-population '" + Name + "' in the survey '" + adaptor.TargetSurvey.Name + "'...");
                // Built without an id, so the copy is saved as a new object.
                DbObjectComposite dbObject = new DbObjectComposite("AV_Survey_SubPopulations", "SubPopulationId", "Caption");

                //set the properties
                dbObject["Caption"].Value = Name;
                dbObject["SubPopulationType"].Value = this.MyDbObject["SubPopulationType"].Value;
				dbObject["Logic12"].Value = this.MyDbObject["Logic12"].Value;
				dbObject["Logic34"].Value = this.MyDbObject["Logic34"].Value;
				dbObject["Logic14"].Value = this.MyDbObject["Logic14"].Value;
				dbObject["ApplyTo"].Value = this.MyDbObject["ApplyTo"].Value;
				dbObject["Description"].Value = this.MyDbObject["Description"].Value;
				dbObject["Version"].Value = this.MyDbObject["Version"].Value;
                // The copy belongs to the target survey; its UserId is not set, so Save uses the
                // current user as owner.
                dbObject["SurveyId"].Value = adaptor.TargetSurvey.Id;

                if (Type == eSubPopulationType.GUI)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        string key = MyDbObject[string.Format("QuestionId{0}", i+1)].ValueAsString;
                        // Empty keys mark unused slots and stay empty; every other key must
                        // translate or the whole copy is abandoned.
                        if (key != string.Empty)
                        {
                            string newkey = adaptor.ToTargetKey(key);
                            if (newkey == string.Empty)
                            {
                                if (adaptor.LastException != null)
                                    report.Append("Error during the translation: " + adaptor.LastException.Message);
                                else
                                    report.Append("Unknown error during the translation");
                                return (null);
                            }

                            dbObject[string.Format("QuestionId{0}", i+1)].Value = newkey;
                        }
                        // Condition type and entry codes are copied as they are; only the question
                        // keys change between surveys.
                        dbObject[string.Format("TypeSel{0}", i+1)].Value = MyDbObject[string.Format("TypeSel{0}", i+1)].Value;
                        dbObject[string.Format("arrSel{0}", i+1)].Value = MyDbObject[string.Format("arrSel{0}", i+1)].Value;
                    }
                }
                else
                {
                    // An empty translation is treated as failure, so an empty source script also
                    // ends the copy with null.
                    string newScript = adaptor.ToTargetSurvey(Script);
					if (newScript == string.Empty)
					{
                        if (adaptor.LastException != null)
                            report.Append("Error during the script translation: " + adaptor.LastException.Message);
                        else
                            report.Append("Unknown error during the script translation");
                        return (null);
					}
					
					dbObject[XML_SCRIPT].Value = newScript;
                }

                ISubPopulation subPopulation = new SubPopulation(dbObject);
                eSubPopulationSaveMethod method = eSubPopulationSaveMethod.Implicit;
                // For example, a source with temporary id -10004 produces a Temporary copy that
                // exists only in the analysis control.
                if (this.Id < 0)
                    method = eSubPopulationSaveMethod.Temporary;

                if (subPopulation.Save(method))
                {
                    report.Append("Import of the sub-population '" + subPopulation.Name + "' was sucessfully done");
                    return (subPopulation);
                }

                report.Append("Cannot save the sub-population '" + subPopulation.Name + "'");
                if (subPopulation.LastException != null)
                    report.Append(subPopulation.LastException.Message);
                return (null);
            }

            /// <summary>
            /// Every plain Save uses the Implicit method, which reaches both the database and the
            /// analysis control.
            /// </summary>
            public override bool Save()
            {
                return Save(eSubPopulationSaveMethod.Implicit);
            }

            /// <summary>
            /// Saving requires that no duplicate is at risk in this survey and that the user may
            /// edit this shared item, in addition to the base checks.
            /// </summary>
            protected override bool CanSave()
            {
                return !IsRiskOfDuplicate(SurveyId) &&
                    CanEditSharingItem(SurveyId, false) && base.CanSave();
            }

            protected override bool CanDelete()
            {
                return CanDeleteSharingItem(SurveyId, false) && base.CanDelete();
            }

            /// <summary>
            /// Removes this id from the survey's analysis control; it returns true even when no
            /// control is available.
            /// </summary>
            protected override bool DeleteTemporary()
            {
                int surveyId = MyDbObject["SurveyId"].ValueAsInt;
                IAnalyse avs = AppContext.GetSyvonixVistaCtrl(surveyId);
                if (avs != null)
                    avs.DeleteSubPopulation(Id);
                return (true);
            }

            /// <summary>
            /// Writes the SubPopulation element with ID, name and Desc attributes and either an
            /// HTML-encoded Script child or the GUI Logic element; LoadFromXml(int, XmlNode, ...)
            /// reads this same form back.
            /// </summary>
            public string ToXml()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("<" + XML_SUB_POPULATION);
				sb.Append(Converter.GetXmlAttribute(XML_ID, Id));
				sb.Append(Converter.GetXmlAttribute(XML_NAME, Name));
				sb.Append(Converter.GetXmlAttribute(XML_DESC, Description));
				sb.Append(">");
				
				if (Type == eSubPopulationType.Script)
				{
					sb.Append("<" + XML_SCRIPT + ">");
					sb.Append(Converter.HTMLEncode(Script));
					sb.Append("</" + XML_SCRIPT + ">");
				}
				else
				{
					sb.Append(GUIDefinition.ToXml());	
				}
				// The closing tag is written literally and must stay equal to XML_SUB_POPULATION.
				sb.Append("</SubPopulation>");
				return sb.ToString();
			}

			#endregion
            #region IJSONTransformable Members

            /// <summary>
            /// Writes the id, name, description, md5, and the current user's permission and
            /// resharing level for this survey. The adaptor only adds the beautified version-1.0
            /// script as definition when it is not null.
            /// </summary>
            public string ToJSON(ISyvonixScriptAdapator adaptor)
            {
                JSONBuilder jSONBuilder = new JSONBuilder();
                jSONBuilder.OpenObject();
                jSONBuilder.Append("id", (double)Id);
                jSONBuilder.Append(XML_NAME, Name);
                jSONBuilder.Append("description", Description);
                jSONBuilder.Append("md5", this.GetMD5());
                jSONBuilder.Append("permission", (double)GetPermission(SurveyId, false));
                jSONBuilder.Append("resharing", (double)GetResharingPermission(SurveyId, false));

                if (adaptor != null)
                    jSONBuilder.Append("definition", adaptor.Beautify(this.ToScript("1.0")));

                jSONBuilder.CloseObject();

                return jSONBuilder.ToString();
            }

            /// <summary>
            /// Builds the analysis control's structure. The owner is CreatedBy, or the row's user
            /// when CreatedBy is 0. All four condition slots are filled for both types, with
            /// selections given as response positions.
            /// </summary>
            public DorreVan.SubPopulation ToAVSSubPopulation()
			{
				User user = MyDbObject["UserId"].ValueAsInt != 0 ? 
                    new User(MyDbObject["UserId"].ValueAsInt) : AppContext.GetUser();
				// A row never saved has CreatedBy 0, so ownership falls back to the UserId column
				// or the current user.
				int ownerId = CreatedBy;
				if (ownerId == 0)
					ownerId = user.Id;
				
				DorreVan.SubPopulation avsp = new DorreVan.SubPopulation();
				avsp.lId = Id;
				avsp.strName = Name;
				avsp.strDescription = Description;
				avsp.nType = (short)this.Type;
				avsp.lOwnerId = ownerId;
                avsp.nApplyTo = (short)this.ApplyTo;
				avsp.strScript = this.Script;

				avsp.nLogic12 = (short)GUIDefinition.Logic12;
				avsp.nLogic14 = (short)GUIDefinition.Logic14;
				avsp.nLogic34 = (short)GUIDefinition.Logic34;
				
				// Unused slots send question id -1 and an empty selection.
				avsp.nQuestion1 = GUIDefinition[0].QuestionId;
				avsp.nSelectionType1 = (short)GUIDefinition[0].ConditionType;
				// GetIndexesSelection derives positions from entry codes when needed; the control
				// receives positions, while the database row keeps entry codes.
				avsp.strSelection1 = GUIDefinition[0].GetIndexesSelection();
				avsp.nQuestion2 = GUIDefinition[1].QuestionId;
				avsp.nSelectionType2 = (short)GUIDefinition[1].ConditionType;
				avsp.strSelection2 = GUIDefinition[1].GetIndexesSelection();
				avsp.nQuestion3 = GUIDefinition[2].QuestionId;
				avsp.nSelectionType3 = (short)GUIDefinition[2].ConditionType;
				avsp.strSelection3 = GUIDefinition[2].GetIndexesSelection();
				avsp.nQuestion4 = GUIDefinition[3].QuestionId;
				avsp.nSelectionType4 = (short)GUIDefinition[3].ConditionType;
				avsp.strSelection4 = GUIDefinition[3].GetIndexesSelection();

                return avsp;
			}

            public string ToJSON(bool verbose)
            {
                ISyvonixScriptAdapator adaptor = null;
                if (verbose)
                    adaptor = SyvonixScriptAdaptorFactory.GetAdaptor();

                return ToJSON(adaptor);
            }

            public string ToJSON()
            {
                return ToJSON(false);
            }

            #endregion

            #region IDbObjectSharing Members

            /// <summary>
            /// The sharing methods all forward this object's survey and false to the base sharing
            /// methods.
            /// </summary>
            public IUserSharingCollection GetSharings()
            {
                return GetSharings(SurveyId, false);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, SurveyId, false);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, SurveyId, false);
            }

            #endregion
        }
        #endregion
        #region Class SubPopulationGUIDefinition
        [Serializable()]
        private class SubPopulationGUIDefinition : ISubPopulationGUIDefinition
        {
            public const string XML_DEFINITION = "Logic";

            private const string XML_LOGIC12 = "L12";
            private const string XML_LOGIC34 = "L34";
            private const string XML_LOGIC14 = "L14";

            /// <summary>
            /// Holds four SubPopulationGUICondition entries, one per slot; it stays null when an
            /// XML constructor gets a node that is not Logic.
            /// </summary>
            private ArrayList m_arrCondition;
            /// <summary>
            /// Operators default to AND, which remains in force when the row or the XML gives no
            /// value.
            /// </summary>
            private eSubPopulationLogic m_nLogic12 = eSubPopulationLogic.AND;
            private eSubPopulationLogic m_nLogic14 = eSubPopulationLogic.AND;
            private eSubPopulationLogic m_nLogic34 = eSubPopulationLogic.AND;

            public SubPopulationGUIDefinition(DbObjectComposite DBObject)
            {
                m_nLogic12 = (eSubPopulationLogic)DBObject["Logic12"].ValueAsInt;
                m_nLogic14 = (eSubPopulationLogic)DBObject["Logic14"].ValueAsInt;
                m_nLogic34 = (eSubPopulationLogic)DBObject["Logic34"].ValueAsInt;
                
                DorreVan.Analyse avsCtrl = null;
                int surveyId = DBObject["SurveyId"].ValueAsInt;
                // Only a saved row has question keys to resolve, so the control is fetched only
                // then; with no control, each condition stays unused.
                if (DBObject.Id != 0)
                    avsCtrl = AppContext.GetSyvonixVistaCtrl(surveyId);

                m_arrCondition = new ArrayList();
                for (int i = 0; i < 4; i++)
                {
                    m_arrCondition.Add(new SubPopulationGUICondition(surveyId, i, DBObject, avsCtrl));
                }
            }

            /// <summary>
            /// Reads the Logic element written by ToXml: L12, L14 and L34 attributes, then
            /// Condition children whose ID attribute names the slot.
            /// </summary>
            public SubPopulationGUIDefinition(XmlNode Node, int SurveyId)
            {
                if (Node.Name != XML_DEFINITION)
                    return;
                
                XmlAttributeCollection xmlAttr = Node.Attributes;
                m_nLogic12 = (eSubPopulationLogic)Converter.GetXmlValue((int)m_nLogic12, xmlAttr[XML_LOGIC12]);
                m_nLogic14 = (eSubPopulationLogic)Converter.GetXmlValue((int)m_nLogic14, xmlAttr[XML_LOGIC14]);
                m_nLogic34 = (eSubPopulationLogic)Converter.GetXmlValue((int)m_nLogic34, xmlAttr[XML_LOGIC34]);

                m_arrCondition = new ArrayList();
                // All four slots start unused, so conditions missing from the XML stay empty.
                for (int i = 0; i < 4; i++)
                {
                    m_arrCondition.Add(new SubPopulationGUICondition(i, SurveyId));
                }

                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode SubNode = Node.ChildNodes[i];
                    if (SubNode.Name != SubPopulationGUICondition.XML_CONDITION)
                        continue;

                    xmlAttr = SubNode.Attributes;
                    // ID is 1-based: ID 1 fills slot 0. An ID outside 1 to 4 makes the ArrayList
                    // indexer throw.
                    int IDBefore = Converter.ToInt(xmlAttr[SubPopulationGUICondition.XML_ID].Value) - 1;
                    m_arrCondition[IDBefore] = new SubPopulationGUICondition(SurveyId, IDBefore, SubNode);
                }
            }

            /// <summary>
            /// Cross-tab form: the same operator attributes, but conditions come as children named
            /// Condition0 to Condition3, matched to slots 0 to 3, with every problem written to the
            /// report.
            /// </summary>
            public SubPopulationGUIDefinition(XmlNode Node, int SurveyId, IPortfolioReport Report)
            {
                if (Node.Name != XML_DEFINITION)
                    return;
                
                XmlAttributeCollection xmlAttr = Node.Attributes;
                m_nLogic12 = (eSubPopulationLogic)Converter.GetXmlValue((int)m_nLogic12, xmlAttr[XML_LOGIC12]);
                m_nLogic14 = (eSubPopulationLogic)Converter.GetXmlValue((int)m_nLogic14, xmlAttr[XML_LOGIC14]);
                m_nLogic34 = (eSubPopulationLogic)Converter.GetXmlValue((int)m_nLogic34, xmlAttr[XML_LOGIC34]);

                m_arrCondition = new ArrayList();
                for (int i = 0; i < 4; i++)
                {
                    m_arrCondition.Add(new SubPopulationGUICondition(i, SurveyId));
                }

                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    XmlNode SubNode = Node.ChildNodes[i];

                    // Child elements with any other name are ignored.
                    if (SubNode.Name == SubPopulationGUICondition.XML_CONDITION + "0")
                        m_arrCondition[0] = new SubPopulationGUICondition(SurveyId, 0, SubNode, Report);
                    else if (SubNode.Name == SubPopulationGUICondition.XML_CONDITION + "1")
                        m_arrCondition[1] = new SubPopulationGUICondition(SurveyId, 1, SubNode, Report);
                    else if (SubNode.Name == SubPopulationGUICondition.XML_CONDITION + "2")
                        m_arrCondition[2] = new SubPopulationGUICondition(SurveyId, 2, SubNode, Report);
                    else if (SubNode.Name == SubPopulationGUICondition.XML_CONDITION + "3")
                        m_arrCondition[3] = new SubPopulationGUICondition(SurveyId, 3, SubNode, Report);
                }
            }

            #region SubPopulationGUIDefinition Members

            public ISubPopulationGUICondition this[int index]
            {
                // Index 0 to 3 selects a slot; the value is cast back to the interface on read.
                get { return (ISubPopulationGUICondition)m_arrCondition[index]; }
                set { m_arrCondition[index] = value; }
            }
            
            public eSubPopulationLogic Logic12
            {
                get { return m_nLogic12; }
                set { m_nLogic12 = value; }
            }
            
            public eSubPopulationLogic Logic14
            {
                get { return m_nLogic14; }
                set { m_nLogic14 = value; }
            }
            
            public eSubPopulationLogic Logic34
            {
                get { return m_nLogic34; }
                set { m_nLogic34 = value; }
            }

            /// <summary>
            /// An empty version makes each condition use the shortcut(key) form and adds no header
            /// line.
            /// </summary>
            public string ToScript()
            {
                return this.ToScript(string.Empty);
            }

            /// <summary>
            /// Combines the four condition scripts into one expression and skips empty slots. For
            /// example, with only slot0 "(A)", slot2 "(B)" and slot3 "(C)" filled and all AND, the
            /// result is "(((A)) AND ((B) AND (C)))". With just slot1 "(A)" filled, it becomes
            /// "((A))".
            /// </summary>
            public string ToScript(string version)
            {
                if (m_arrCondition == null)
                    return string.Empty;

                string txt12 = this[0].ToScript(version);
                // Only the AND value maps to "AND"; any other stored value produces "OR".
                string logic12 = m_nLogic12 == eSubPopulationLogic.AND ? "AND" : "OR";
                string txt34 = this[1].ToScript(version);
                string logic14 = m_nLogic14 == eSubPopulationLogic.AND ? "AND" : "OR";
                string txt56 = this[2].ToScript(version);
                string logic34 = m_nLogic34 == eSubPopulationLogic.AND ? "AND" : "OR";
                string txt78 = this[3].ToScript(version);

                string section12 = txt12;
                if ((txt12.Length != 0) && (txt34.Length != 0))
                    section12 = string.Format("{0} {1} {2}", txt12, logic12, txt34);
                else if (txt12.Length == 0)
                    section12 = txt34;
                // The first pair is wrapped only when it has text. The second pair is wrapped only
                // when it is combined with the first.
                if (section12.Length != 0)
                    section12 = "(" + section12 + ")";

                string section56 = txt56;
                if ((txt56.Length != 0) && (txt78.Length != 0))
                    section56 = string.Format("{0} {1} {2}", txt56, logic34, txt78);
                else if (txt56.Length == 0)
                    section56 = txt78;
                
                string definition = section12;
                if ((section12.Length != 0) && (section56.Length != 0))
                {
                    section56 = "(" + section56 + ")";
                    definition = "(" + string.Format("{0} {1} {2}", section12, logic14, section56) + ")";
                }
                else if (section12.Length == 0)
                    definition = section56;
                
                // Only version "1.0" gets the GUI header line in front of the expression.
                if (version == "1.0")
                    definition = "'#askiascript -gui -v1.0\r\n" + definition;
                
                return definition;
            }
			
			/// <summary>
			/// Passes the new survey id to each condition; the conditions use it when they are
			/// built from XML.
			/// </summary>
			public void SetSurveyId(int SurveyId)
            {
                for (int i = 0; i < m_arrCondition.Count; i++)
                {
                    ((SubPopulationGUICondition)m_arrCondition[i]).SetSurveyId(SurveyId);
                }
            }
            
            #endregion

            /// <summary>
            /// Writes the operators as integer attributes and then each slot's Condition element;
            /// unused slots write nothing, so the element can hold fewer than four conditions.
            /// </summary>
            public string ToXml()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<" + XML_DEFINITION);
                sb.Append(Converter.GetXmlAttribute(XML_LOGIC12, (int)this.Logic12));
                sb.Append(Converter.GetXmlAttribute(XML_LOGIC34, (int)this.Logic34));
                sb.Append(Converter.GetXmlAttribute(XML_LOGIC14, (int)this.Logic14));
                sb.Append(">");

                for (int i = 0; i < 4; i++)
                    sb.Append(this[i].ToXml());
                
                sb.Append("</" + XML_DEFINITION + ">");
                return sb.ToString();
            }
        }
        #endregion
        #region Class SubPopulationGUICondition
        [Serializable()]
        private class SubPopulationGUICondition : ISubPopulationGUICondition
        {
            public const string XML_CONDITION = "Condition";
            public const string XML_ID = "ID";
            private const string XML_QUESTION = "Question";
            private const string XML_QUESTION_KEY = "QuestionKey";
            private const string XML_TYPE = "Type";
            private const string XML_VALUES = "Values";

            private int m_nSurveyId;
            /// <summary>
            /// One-based slot number (constructor index + 1), used for the column suffix and the
            /// XML ID.
            /// </summary>
            private int m_nIndex;
            /// <summary>
            /// -1 marks an unused slot; ToScript, ToString and ToXml then return an empty string.
            /// </summary>
            private int m_nQuestionId = -1;
            private int m_nConditionType = -1;
            /// <summary>
            /// Semicolon-separated entry codes; this form is stored in the database and in XML.
            /// </summary>
            private string m_strSelectionsEntryCodes = string.Empty; //will be loaded when needed
            /// <summary>
            /// Semicolon-separated 1-based response positions; this form goes to the analysis
            /// control and into closed-question scripts.
            /// </summary>
            private string m_strSelectionsIndexes = string.Empty; //will be loaded when needed

            /// <summary>
            /// Reads the slot's columns from a saved row. The stored question key is turned into a
            /// question id through the control; an unsaved row, a missing control or an unknown key
            /// leaves the slot unused.
            /// </summary>
            public SubPopulationGUICondition(int SurveyId, int Index, DbObjectComposite DBObject, DorreVan.Analyse AVSCtrl)
            {
                this.Init(SurveyId, Index);
                if ((DBObject.Id == 0) || (AVSCtrl == null))
                    return;

                // m_nIndex is already 1-based, so slot 0 reads QuestionId1.
                string key = DBObject[string.Format("QuestionId{0}", m_nIndex)].ValueAsString;
                
                object id;
                AVSCtrl.GetQuestionFromKey(key, out id);
                if (id == null)
                    return;
                m_nQuestionId = (int)id;

                m_nConditionType = DBObject[string.Format("TypeSel{0}", m_nIndex)].ValueAsInt;
                m_strSelectionsEntryCodes = DBObject[string.Format("arrSel{0}", m_nIndex)].ValueAsString;
            }

            /// <summary>
            /// Reads a Condition element with QuestionKey, Type and Values attributes. A survey id
            /// of 0, a missing control, an empty key or an unknown key leaves the slot unused.
            /// </summary>
            public SubPopulationGUICondition(int SurveyId, int Index, XmlNode Node)
            {
                Init(SurveyId, Index);
                if (m_nSurveyId == 0)
                    return;
                
                DorreVan.Analyse avsCtrl = AppContext.GetSyvonixVistaCtrl(m_nSurveyId);
                if (avsCtrl == null)
                    return;
                
                XmlAttributeCollection xmlAttr = Node.Attributes;
                string key = Converter.GetXmlValue(string.Empty, xmlAttr[XML_QUESTION_KEY]);
                if (key == string.Empty)
                    return;
                
                object id;
                avsCtrl.GetQuestionFromKey(key, out id);
                if (id == null)
                    return;
                m_nQuestionId = (int)id;

                m_nConditionType = Converter.GetXmlValue(m_nConditionType, xmlAttr[XML_TYPE]);
                m_strSelectionsEntryCodes = Converter.GetXmlValue(m_strSelectionsEntryCodes, xmlAttr[XML_VALUES]);
            }

            /// <summary>
            /// Reads a cross-tab condition by question shortcut. Missing Question or Type
            /// attributes leave the slot unused without a report, while an empty or unknown
            /// shortcut is reported.
            /// </summary>
            public SubPopulationGUICondition(int SurveyId, int Index, XmlNode Node, IPortfolioReport Report)
            {
                Init(SurveyId, Index);
                if (m_nSurveyId == 0)
                    return;

                if (Node.Attributes[XML_QUESTION] == null || Node.Attributes[XML_TYPE] == null)
                    return;
                
                string shortcut = Node.Attributes[XML_QUESTION].Value;
                if (shortcut == string.Empty)
                {
                    Report.Append("The shortcut of question is empty, cannot create the condition for the sub-population");
                    return;
                }

                IQuestion question = QuestionFactory.GetQuestionByShortcut(shortcut);
                if (question == null)
                {
                    Report.Append("Cannot found the question with the shortcut '" + shortcut + "' into the condition of sub-population");
                    return;
                }
                m_nQuestionId = question.Id;
                m_nConditionType = Converter.GetXmlValue(m_nConditionType, Node.Attributes[XML_TYPE]);
                // The Values attribute defaults to empty here; ReloadIndexes then derives the
                // positions from the entry codes.
                m_strSelectionsEntryCodes = Converter.GetXmlValue(m_strSelectionsIndexes, Node.Attributes[XML_VALUES]);
                ReloadIndexes();
            }

            public SubPopulationGUICondition(int SurveyId, int Index)
            {
                this.Init(SurveyId, Index);
            }

            private void Init(int SurveyId, int Index)
            {
                m_nSurveyId = SurveyId;
                // Stores the 1-based slot number, so index 0 becomes 1.
                m_nIndex = Index + 1;
            }
            #region SubPopulationGUITypeRule Members

            public int QuestionId
            {
                get { return m_nQuestionId; }
                set { m_nQuestionId = value; }
            }
            
            public int ConditionType
            {
                get
                {
                    return m_nConditionType;
                }
                set
                {
                    m_nConditionType = value;
                }
            }

            /// <summary>
            /// Returns entry codes, deriving them from positions only when the codes are empty and
            /// positions exist.
            /// </summary>
            public string GetEntryCodesSelection()
            {
                if ((m_strSelectionsEntryCodes == string.Empty) && (m_strSelectionsIndexes != string.Empty))
                    ReloadEntryCodes();
                return m_strSelectionsEntryCodes;
            }

            /// <summary>
            /// Returns positions, deriving them from entry codes only when positions are empty and
            /// codes exist.
            /// </summary>
            public string GetIndexesSelection()
            {
                if ((m_strSelectionsEntryCodes != string.Empty) && (m_strSelectionsIndexes == string.Empty))
                    ReloadIndexes();
                return m_strSelectionsIndexes;
            }

            /// <summary>
            /// Turns positions into entry codes for a closed question. For example, "2;4" reads
            /// Responses[1] and Responses[3], and codes "B" and "D" give "B;D". Responses without
            /// an entry code are skipped, and a non-closed question keeps the positions text
            /// unchanged.
            /// </summary>
            private void ReloadEntryCodes()
            {
                IQuestion quest = QuestionFactory.GetQuestion();
                quest.Id = m_nQuestionId;
                quest.Refresh();

                //It is not needed to convert if it is an open question
                m_strSelectionsEntryCodes = m_strSelectionsIndexes;
                if (!quest.IsClosed())
                    return;

                string[] resp = m_strSelectionsIndexes.Split(';');
                string entryCodes = string.Empty;
                for (int i = 0; i < resp.Length; i++)
                {
                    // Positions are 1-based, so 1 is subtracted before indexing the responses.
                    IResponse response = quest.Responses[Converter.ToInt(resp[i]) - 1];
                    if (response != null)
                    {
                        string ec = response.EntryCode;
                        if (ec != string.Empty)
                        {
                            if (entryCodes != string.Empty)
                                entryCodes += ";";
                            entryCodes += ec;
                        }
                    }
                }
                m_strSelectionsEntryCodes = entryCodes;
            }

            /// <summary>
            /// Turns entry codes into 1-based positions for a closed question. For example, codes
            /// "B;D" that match the second and fourth responses give "2;4". Codes with no matching
            /// response are dropped, and a non-closed question copies the codes unchanged.
            /// </summary>
            private void ReloadIndexes()
            {
                IQuestion quest = QuestionFactory.GetQuestion();
                quest.Id = m_nQuestionId;
                quest.Refresh();
                
                //It is not needed to convert if it is an open question
                m_strSelectionsIndexes = m_strSelectionsEntryCodes;
                if (!quest.IsClosed())
                    return;
                
                string[] respKeys = m_strSelectionsEntryCodes.Split(';');
                string indexes = string.Empty;
                for (int i = 0; i < respKeys.Length; i++)
                {
                    IResponse response = quest.Responses.GetFromUniqueIdentifier(respKeys[i]);
                    if (response != null)
                    {
                        int idx = ((IBasicList<IResponse>)quest.Responses).IndexOf(response);
                        if (idx != -1)
                        {
                            if (indexes != string.Empty)
                                indexes += ";";
                            indexes += ((idx+1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                }
                m_strSelectionsIndexes = indexes;
            }

            /// <summary>
            /// Sets both forms directly without checking that they agree; later lazy reloads only
            /// fill whichever form is empty.
            /// </summary>
            public void SetSelections(string indexes, string entryCodes)
            {
                m_strSelectionsIndexes = indexes;
                m_strSelectionsEntryCodes = entryCodes;
            }

            public string ToScript()
            {
                return this.ToScript(string.Empty);
            }

            /// <summary>
            /// Builds one parenthesised script clause, or an empty string when the slot is unused
            /// or the question cannot be loaded.
            /// </summary>
            public string ToScript(string Version)
            {
                if (m_nQuestionId == -1)
                    return string.Empty;

                IQuestion quest = QuestionFactory.GetQuestion();
                quest.Id = m_nQuestionId;
                if (!quest.Refresh())
                    return string.Empty;

				// Closed questions index the five names with the condition type; other questions
				// index the ten templates, where ##Q## becomes the question reference and ##A##
				// and ##B## become the first two entry codes.
				string[] CondTypeArray = {"Has", "HasNone", "HasAll", "HasAndNoOther", "HasAllAndNoOther"};
				string[] NumericSelTypeArray = { "##Q## = -999999.99", 
												   "##Q## = -888888.88",
												   "##Q## = ##A##",	
												   "##Q## <> ##A##",	
												   "##Q## < ##A##", 	
												   "##Q## <= ##A##",
												   "##Q## > ##A##",
												   "##Q## >= ##A##",
												   "##Q## >= ##A## AND ##Q## <= ##B##", 
												   "##Q## < ##A## OR ##Q## > ##B##" };
				
				//1.0
				string key = string.Empty;
				// Version "1.0" uses ??shortcut??; any other version, including the empty one,
				// uses ??shortcut(key)??.
				if (Version == "1.0")
					key = "??" + quest.Shortcut + "??";
				else //1.1
					key = "??" + quest.Shortcut + "(" + quest.Key + ")??";
				
                // Indexes are refreshed from the entry codes, when there are any, before each use,
                // because closed-question scripts refer to response positions, not entry codes.
                if (m_strSelectionsEntryCodes != string.Empty)
                    ReloadIndexes();
				string txt = string.Empty;
				if (quest.IsClosed())
					txt = key + " " + CondTypeArray[m_nConditionType] + " {" + m_strSelectionsIndexes + "}";
				else
				{
					// For example, type 8 with entry codes "10;20" gives "??Q1?? >= 10 AND ??Q1??
					// <= 20".
					txt = NumericSelTypeArray[m_nConditionType].Replace("##Q##", key);
					string[] ids = m_strSelectionsEntryCodes.Split(';');
					txt = txt.Replace("##A##", ids.Length > 0 ? ids[0] : string.Empty);
					txt = txt.Replace("##B##", ids.Length > 1 ? ids[1] : string.Empty);
				}
                return "(" + txt + ")";
            }

            /// <summary>
            /// Builds a translated, readable description of the condition, or an empty string when
            /// the slot is unused or the question cannot be loaded.
            /// </summary>
            public override string ToString()
            {
                if (m_nQuestionId == -1)
                    return string.Empty;

                // Label keys are indexed by the condition type in the same order as the name and
                // template arrays in ToScript.
                string[] strTitleKW ={ "lblKwAtLeastOne", "lblKwNone", "lblKwAll", "lblKwAtLeastOneAndNoOther", "lblKwAllAndNoOther" };
				string[] strTitleNN ={ "lblKwXIsDK", "lblKwIsNA", "lblKwX=A", "lblKwX<>A", "lblKwX<A", "lblKwX<=A", "lblKwX>A", "lblKwX>=A", "lblKwA<=X<=B", "lblKwX<AorX>B" };

                IQuestion quest = QuestionFactory.GetQuestion();
                quest.Id = m_nQuestionId;
                if (!quest.Refresh())
                    return string.Empty;
                
                Translation trans = AppContext.GetTranslation();
                string sQuestion = quest.ShortCaption;
                string sCondition = trans[quest.IsClosed() ? strTitleKW[m_nConditionType] : strTitleNN[m_nConditionType]];
                string[] params1 = m_strSelectionsEntryCodes.Split(';');
                string defText = trans["lblKwIf"] + " ";
                
                if (quest.IsClosed())
                {
					string postCondition = string.Empty;
					// Empty codes and codes with no matching response are skipped, so "A;;Z" lists
					// only the captions it can resolve, for example {'Yes'}.
					for(int i=0; i<params1.Length; i++)
					{
						if (params1[i] == string.Empty)
							continue;
						
						IResponse response = quest.Responses.GetFromUniqueIdentifier(params1[i]);
						if (response == null)
							continue;
						
						if (postCondition != string.Empty)
							postCondition += ", ";
						postCondition += "'" + response.Caption + "'";
					}
					postCondition = "{" + postCondition + "}";
                    defText += string.Format("'{0}'{1}{2}", sQuestion, sCondition, postCondition);
                }
                else
                {
                    // The [x], [a] and [b] markers in the translated label are replaced by the
                    // quoted short caption and the first two entry codes.
                    string txt = sCondition.Replace("[x]", "'" + sQuestion + "'");
					txt = txt.Replace("[a]", params1.Length > 0 ? params1[0] : string.Empty);
					txt = txt.Replace("[b]", params1.Length > 1 ? params1[1] : string.Empty);
                    defText += txt;
                }
                return defText;
            }
			
			/// <summary>
			/// Updates only the stored survey id; the question id and selections stay as they are.
			/// </summary>
			public void SetSurveyId(int SurveyId)
            {
				m_nSurveyId = SurveyId;
            }
            
            /// <summary>
            /// Writes a Condition element with ID, QuestionKey, Question shortcut, Type and
            /// entry-code Values. The entry codes are derived first when only positions are known,
            /// and nothing is written when the slot is unused or the question fails to load.
            /// </summary>
            public string ToXml()
            {
                if (m_nQuestionId == -1)
                    return string.Empty;
				
                IQuestion quest = QuestionFactory.GetQuestion();
                quest.Id = m_nQuestionId;
                if (!quest.Refresh())
                    return string.Empty;

                StringBuilder sb = new StringBuilder();
                sb.Append("<" + XML_CONDITION);
                sb.Append(Converter.GetXmlAttribute(XML_ID, m_nIndex));
                sb.Append(Converter.GetXmlAttribute(XML_QUESTION_KEY, quest.Key));
                sb.Append(Converter.GetXmlAttribute(XML_QUESTION, quest.Shortcut));
                sb.Append(Converter.GetXmlAttribute(XML_TYPE, m_nConditionType));
                sb.Append(Converter.GetXmlAttribute(XML_VALUES, GetEntryCodesSelection()));
                sb.Append("/>");

                return sb.ToString();
            }
            #endregion
        }
        #endregion
    }
}
