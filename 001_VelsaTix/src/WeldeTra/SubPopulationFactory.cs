using System;
using System.Xml;
using System.Text;
using System.Data;
using System.Web;
using System.Collections.Generic;

using Analysis;
using Analysis.UserData;
using Analysis.XTab;
using MelveZo;
using TelneNo;
using VelreNix.Cryptography;
using DalnoVia;
using LorreLio;
using EvroZo;

namespace WeldeTra
{
	#region class SubPopulationFactory
	/// <summary>The SubPopulationFactory class
	///  contains the factory to access to the ISubPopulation
	///  and the ISubPopulationCollection
	///</summary>
	public sealed class SubPopulationFactory
	{
		//********************************************************
		#region Interface ISubPopulation
		/// <summary>
		/// Gets a empty sub-population
		/// </summary>
		/// <returns>Return the object ISubPopulation</returns>
		public static ISubPopulation GetSubPopulation()
		{
			return new SubPopulation();
		}
		/// <summary>
		/// Returns null when nothing matches, when the reader cannot be opened, or when the row is
		/// deleted or belongs to another survey.
		/// </summary>
		public static ISubPopulation GetSubPopulationByName(int SurveyId,int UserId,string Name)
		{
			string strSql = "SELECT * FROM AV_Survey_SubPopulations WHERE Caption='" +
				Query.FormatString(Name) +
				"' AND isDeleted=0 AND SurveyId=" + SurveyId +
				" AND UserId="+UserId;
			Query Q = QueryFactory.GetQuery();
			IDataReader DR = Q.GetReader(strSql);
			if(DR == null)
				return null;
			SubPopulation SP = null;
			DataTable dtb = Q.GetSchemaTable("AV_Survey_SubPopulations");
			if(DR.Read())
			{
				SP = new SubPopulation(new DbObjectComposite("AV_Survey_SubPopulations","SubPopulationId","Caption",dtb,DR));
			}
			DR.Close();
			// Besides the SQL filter, the deleted flag and the survey are checked again on the
			// loaded object before it is returned.
			if(SP==null)
				return null;
			if(SP.IsDeleted)
				return null;
			if(SP.SurveyId!=SurveyId)
				return null;
			return SP;
		}
		/// <summary>
		/// Gets the sub-population with the id.
		/// </summary>
		/// <param name="SubPopulationId">The id of sub-population</param>
		/// <returns>Return the object ISubPopulation</returns>
		public static ISubPopulation GetSubPopulation(int SubPopulationId)
		{
			// Load failures are reported through LastException, and then null is returned instead
			// of a partly loaded object.
			ISubPopulation T = new SubPopulation(SubPopulationId);
			if(T.LastException != null)
				return null;
			return T;
		}
		/// <summary>
		/// Gets the sub-population which is default when creates the survey.
		/// </summary>
		/// <returns>Return the object ISubPopulation</returns>
		public static ISubPopulation GetAllInterviews()
		{
			return new SubPopulationDefault();
		}
		/// <summary>
		/// Gets the sub-population with the DbObject.
		/// </summary>
		/// <param name="DbObject">The object DbObjectComposite where the data will be loaded</param>
		/// <returns>Return the object ISubPopulation</returns>
		public static ISubPopulation GetSubPopulation(DbObjectComposite DbObject)
		{
			return new SubPopulation(DbObject);
		}
		public static ISubPopulation GetSubPopulation(int SurveyId, XmlNode Node, ePortfolioItemLoadingType LoadingType)
		{
			return new SubPopulation(SurveyId,Node, LoadingType);
		}
		/// <summary>
		/// Gets the sub-population from a XML node.
		/// </summary>
		/// <param name="Node">The XML node where the sub-population will be loaded from</param>
		/// <param name="Context">The context where the sub-population will be loaded from</param>
		/// <returns>Return the object ISubPopulation</returns>
		public static ISubPopulation GetSubPopulation(XmlNode Node,IXTabDefinitionContext Context, IPortfolioReport Report)
		{
			// When matching by name, an existing non-deleted item with the same caption for this
			// survey and user is reused. Only when none is found is the node imported as a new
			// item.
			if(Context.MatchSubPopulationByName==false)
				return new SubPopulation(Node,Context,Report);
			XmlAttributeCollection atts = Node.Attributes;
			string strName = Converter.GetXmlValue(string.Empty,atts["Name"]);
			if(strName == string.Empty)
			{
				Report.Append("Could not find the name of the sub-population");
				return null;
			}
			string strSql = "SELECT * FROM AV_Survey_SubPopulations WHERE Caption='" +
				Query.FormatString(strName) +
				"' AND isDeleted=0 AND SurveyId=" + Context.SurveyId +
				" AND UserId="+Context.UserId;
			Query Q = QueryFactory.GetQuery();
			IDataReader DR = Q.GetReader(strSql);
			SubPopulation SP = null;
			// The reader is assumed to be non-null here, unlike in GetSubPopulationByName.
			if(DR.Read())
			{
				DataTable dtb = Q.GetSchemaTable("AV_Survey_SubPopulations");
				SP = new SubPopulation(new DbObjectComposite("AV_Survey_SubPopulations","SubPopulationId","Caption",dtb,DR));
			}
			DR.Close();
			if(SP == null)
				SP = new SubPopulation(Node,Context,Report);
			return SP;
		}
		public static ISubPopulation GetSubPopulationFromSurveyFile(int SurveyId,int SubPopulationId)
		{
			TalraRel S = SurveyFactory.GetSurvey(SurveyId);
			IRemoteCall Call = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
			HashList Args = new HashList();
			Args.Add("sryId",SurveyId);
			Args.Add("spId",SubPopulationId);
			IServer Srv = ServerFactory.GetServer(S.ServerId);
			string strXml = Call.CallAndWaitResponse(Srv,"GetSubPopDefFromSurvey",Args);
			// An empty response or malformed XML both give null. The definition is loaded as
			// Static.
			if(strXml == string.Empty)
				return null;
			XmlDocument Doc = new XmlDocument();
			try
			{
				Doc.LoadXml(strXml);
			}
			catch
			{
				return null;
			}
			ISubPopulation spl = new SubPopulation(SurveyId,Doc.DocumentElement,ePortfolioItemLoadingType.Static);
			return spl;
		}
		#endregion
		//********************************************************
		#region Interface ISubPopulationCollection
		/// <summary>
		/// Gets a empty collection of sub-populations
		/// </summary>
		/// <returns>Return the object ISubPopulationCollection</returns>
		public static ISubPopulationCollection GetCollection()
		{
			return new SubPopulationCollection();
		}
		/// <summary>
		/// Gets a collection of sub-populations with the user
		/// </summary>
		/// <param name="SurveyId">The id of survey</param>
		/// <param name="MyUser">The object User</param>
		/// <returns>Return the object ISubPopulationCollection</returns>
		public static ISubPopulationCollection GetCollection(int SurveyId,User MyUser)
		{
			return new SubPopulationCollection(SurveyId,MyUser);
		}
		/// <summary>
		/// Gets a collection of sub-populations with the group
		/// </summary>
		/// <param name="SurveyId">The id of survey</param>
		/// <param name="MyGroup">The object Group</param>
		/// <returns>Return the object ISubPopulationCollection</returns>
		public static ISubPopulationCollection GetCollection(int SurveyId,Group MyGroup)
		{
			return new SubPopulationCollection(SurveyId,MyGroup);
		}
		public static ISubPopulationCollection GetCollectionFromSurveyFile(int SurveyId)
		{
			ISubPopulationCollection sps = new SubPopulationCollection();
			TalraRel S = SurveyFactory.GetSurvey(SurveyId);
			IRemoteCall Call = RemoteFactory.GetRemoteCall(eRemoteService.SyvonixVistaManager);
			HashList Args = new HashList();
			Args.Add("sryId",SurveyId);
			IServer Srv = ServerFactory.GetServer(S.ServerId);
			string strXml = Call.CallAndWaitResponse(Srv,"GetSubPopListFromSurvey",Args);
			// On an empty or unparsable response the empty collection is returned, never null.
			if(strXml == string.Empty)
				return sps;
			HashList hlst = new HashList();
			if(hlst.FromXml(strXml) == false)
				return sps;
			for(int i=0;i<hlst.Count;++i)
			{
				// Each key of the returned list is an id and each value is a caption. Items are
				// built with id and name only.
				int nId = Converter.ToInt(hlst.GetKey(i));
				string strName = hlst[i].ToString();
				sps.Add(new SubPopulation(nId,strName));
			}
			return sps;
		}
		#endregion
		//********************************************************
		#region Encryption

		const string ENCRYPTION_KEY = "<encryption-key>";
		
		/// <summary>
		/// Builds an encrypted key from the specified sub-population which allows to retrieves the sub-population from the context of the analysis API
		/// </summary>
		/// <param name="subPopulation">The sub-population for which to create an encrypted key</param>
		/// <returns>An encrypted key representing the sub-population</returns>
		[System.CLSCompliant(false)]
		public static string GetEncryptedKey(ISubPopulation subPopulation)
		{
			CryptographyEngine cryptographyEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
			String strKey = cryptographyEngine.Encrypt(subPopulation.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),ENCRYPTION_KEY);
			return System.Web.HttpUtility.UrlEncode(strKey);
		}

		/// <summary>
		/// Retrieves the sub-population from its encrypted key
		/// </summary>
		/// <param name="key">The encrypted key for the sub-population</param>
		/// <returns>The sub-population object if valid, otherwise null</returns>
		[System.CLSCompliant(false)]
		public static ISubPopulation GetFromEncryptedKey(string key)
		{
			CryptographyEngine cryptographyEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Rijndael);
			String strId = cryptographyEngine.Decrypt(key,ENCRYPTION_KEY);
			// An empty or non-numeric decryption result gives null instead of an exception.
			if(strId == string.Empty)
				return null;
			if (MelveZo.MathUsefull.IsNumber(strId) == false)
				return null;
			int subPopulationId = Converter.ToInt(strId);
			ISubPopulation subPopulation = SubPopulationFactory.GetSubPopulation(subPopulationId);
			return subPopulation;
		}

		#endregion
		//********************************************************
		#region Tags and constants
		/// <summary>
		/// The constant for the type of object for the sub-population
		/// </summary>
		public const string OBJECT_TYPE = "subpopulation";
		/// <summary>
		/// The id of sub-population of type "All interviews"
		/// </summary>
		public const int ALL_INTERVIEWS_ID = -1;
		public const string XML_SUB_POPULATIONS = "SubPopulations";
		public const string XML_SUB_POPULATION = "SubPopulation";
		public const string XML_ID = "ID";
		#endregion
		//********************************************************
		#region class SubPopulationCollection
		/// <summary>
		///		This class maintain the list of Sub-populations
		/// </summary>
		[Serializable]
		class SubPopulationCollection : MelveZo.BasicListBase<ISubPopulation>, ISubPopulationCollection
		{
			/// <summary>
			/// Create the collection of Sub-populations
			/// What is used by the SubPopulationFactory class to obtain an empty
			/// collection
			/// </summary>
			public SubPopulationCollection()
			{
			}
			/// <summary>
			/// Create the collection of subPopulations by a user
			/// </summary>
			public SubPopulationCollection(int surveyId, User user)
			{
                String strQuery = DbObjectCollectionBase.GetSharedSqlString(OBJECT_TYPE, "AV_Survey_SubPopulations",
                    "SubPopulationId", "Caption", user, surveyId, false);
				this.InitCollection(strQuery,surveyId,true);
			}
			/// <summary>
			/// Create the collection of subPopulations by a group
			/// </summary>
			public SubPopulationCollection(int surveyId, Group MyGroup)
			{
				String strQuery = DbObjectCollectionBase.GetSQLString("AV_Survey_SubPopulations",
					"SubPopulationId",
					"Caption",
					MyGroup,
					",AV_Survey_SubPopulations.SurveyId",
					" AND AV_Survey_SubPopulations.SurveyId="+surveyId);
				this.InitCollection(strQuery,surveyId,false);
			}
			/// <summary>
			/// Initiliaze the collection
			/// </summary>
			/// <param name="SQLQuery">The string SQL which bring the values into the collection</param>
			/// <param name="SurveyId">The id of survey</param>
			/// <param name="LoadVirtual">Indicates if the virtual objects must be loaded</param>
			private void InitCollection(string SQLQuery,int SurveyId,bool LoadVirtual)
			{
				/*
				 * Before all we add the SubPopulationDefault() Object to be the first in the
				 * list
				 */
				this.Add(new SubPopulationDefault());
				/*
				 * Now it's the turn of the user object
				 */
				Query Q = QueryFactory.GetQuery();
				DataTable dtb = Q.GetSchemaTable("AV_Survey_SubPopulations");
				IDataReader DR = Q.GetReader(SQLQuery);
				while(DR.Read())
				{
					this.Add(new SubPopulation(new DbObjectComposite("AV_Survey_SubPopulations",
											"SubPopulationId","Caption",dtb,DR)));
				}
				DR.Close();
				// Only the user-based collection adds virtual objects. Group collections pass
				// false.
				if(LoadVirtual == false)
					return;
				/*
				 * Now let's came to virtual objects.
				 */
				IVirtualObjectCollection vitalobjs = VirtualObjectFactory.GetCollection("AV_Survey_SubPopulations");
				IEnumerator<IVirtualObject> enu = vitalobjs.GetEnumerator();
				while(enu.MoveNext())
				{
					// The virtual object list is not filtered by survey, so the filtering happens
					// here.
					if(enu.Current.SurveyId == SurveyId)
					{
						this.Add(new SubPopulation(enu.Current.Id));
					}
				}
			}
			#region Interface IXMLTransformable
			/// <summary>
			/// Returns a string which as the XML definition
			/// </summary>
			/// <returns>Returns a string which as the XML definition</returns>
			public string ToXml()
			{
				StringBuilder strXML = new StringBuilder();
				strXML.Append("<" + XML_SUB_POPULATIONS + ">");
				IEnumerator<ISubPopulation> enu = this.GetEnumerator();
				while(enu.MoveNext())
				{
					strXML.Append(enu.Current.ToXml());
				}
				strXML.Append("</" + XML_SUB_POPULATIONS + ">");
				return strXML.ToString();
			}
			#endregion
			#region Interface IJSONTransformableVerbosable
			/// <summary>
			/// Returns a string which as the JSON definition
			/// </summary>
			/// <returns>Returns a string which as the JSON definition</returns>
			public string ToJSON(ISyvonixScriptAdapator adaptor)
			{
				JSONBuilder jsonBuilder = new JSONBuilder();
				foreach(ISubPopulation subPopulation in this)
				{
					jsonBuilder.Append(subPopulation.ToJSON(adaptor));
				}
				return jsonBuilder.ToString();
			}
			/// <summary>
			/// Returns a string which as the JSON definition
			/// </summary>
			/// <returns>Returns a string which as the JSON definition</returns>
			public string ToJSON(bool verbose)
			{
				ISyvonixScriptAdapator adaptor = null;
				if (verbose)
				{
					adaptor = SyvonixScriptAdaptorFactory.GetAdaptor();
				}
				return ToJSON(adaptor);
			}
			#endregion
			#region Interface IJSONTransformable
			/// <summary>
			/// Returns a string which as the JSON definition
			/// </summary>
			/// <returns>Returns a string which as the JSON definition</returns>
			public string ToJSON()
			{
				return ToJSON(false);
			}
			#endregion
		}
		#endregion
		//********************************************************
		#region class SubPopulationDefault
		/// <summary>
		///		This class implements the specific behavior for the 
		///		default sub-population which will be the first which appear
		///		under "All questions " folder
		///		<b>You MUST NOT try to use this class directly!!!</b>
		/// </summary>
		[Serializable]
		class SubPopulationDefault : DbObjectNullBase, ISubPopulation
		{
			/// <summary>
			/// Create a new sub-population
			/// </summary>
			public SubPopulationDefault()
			{
				Translation Tr = AppContext.GetTranslation();
				this.Init(ALL_INTERVIEWS_ID,Tr["txtAllInterviews"]);
			}
			/// <summary>
			/// Gets or sets the id of survey
			/// </summary>
			public int SurveyId
			{
				get
				{
					// "All interviews" has no survey, no script and no GUI definition. Every
					// setter throws so it cannot be edited.
					return 0;
				}
				set
				{
					throw new System.InvalidOperationException("Cannot set the survey id of 'All interviews' item");
				}
			}
			/// <summary>
			/// Gets or sets the type of sub-population
			/// </summary>
			public eSubPopulationType Type
			{
				get
				{
					return eSubPopulationType.Script;
				}
				set
				{
					throw new System.InvalidOperationException("Cannot set the type of 'All interviews' item");
				}
			}
			/// <summary>
			/// Gets or sets the script of sub-population if
			/// it's defined by the script
			/// </summary>
			public string Script
			{
				get
				{
					return string.Empty;
					
				}
				set
				{
					throw new System.InvalidOperationException("Cannot set the script of 'All interviews' item");
				}
			}
			/// <summary>
			/// Returns the definition of script using an argument
			/// </summary>
			/// <param name="version">The version of scripting language. The format is "1.0"</param>
			/// <returns>Returns the definition of script</returns>
			public string ToScript(string version)
			{
				return string.Empty;
			}
			/// <summary>
			/// Gets or sets the graphical user's interface object
			/// </summary>
			public ISubPopulationGUIDefinition GUIDefinition
			{
				get
				{
					return null;
				}
				set
				{
					throw new System.InvalidOperationException("Cannot set the GUI definition of 'All interviews' item");
				}
			}
			/// <summary>
			/// Gets or sets the description
			/// </summary>
			public string Description
			{
				get {return string.Empty;}
				set
				{
					throw new System.InvalidOperationException("Cannot set the description of 'All interviews' item");
				}
			}
			/// <summary>
			/// Saves the data in the database
			/// </summary>
			/// <returns>If return false then an error occured</returns>
			public bool Save(eSubPopulationSaveMethod method)
			{
				// "All interviews" is never stored, so both Save overloads report failure.
				return false;
			}
			/// <summary>
			/// Saves the data in the database
			/// </summary>
			/// <param name="Owner">The owner</param>
			/// <returns>If return false then an error occured</returns>
			public bool Save(User Owner)
			{
				return false;
			}
			/// <summary>
			/// This method returns a <b>Boolean</b> collection which represents the interviews accepted by sub-population
			/// </summary>
			/// <returns>An array of boolean objects if OK, otherwise null</returns>
			public object[] ToBooleanInterviews()
			{
				return null;
			}
			/// <summary>
			/// Creates a new sub-population according to the definition
			/// </summary>
			/// <param name="adaptor">Indicates where to copy the object</param>
			/// <param name="report">The report where to filed the action</param>
			/// <returns>Return the new collection if OK, otherwise null=Error</returns>
			/// <remarks>This method haven't any meaning for this class. It must be implemented for future utilization.</remarks>
			public ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
			{
				// Copying returns this same shared default instance, not a new one.
				return this;
			}
			#region Interface IXMLTransformable
			/// <summary>
			/// Returns the sub-population definition in xml format
			/// </summary>
			/// <returns>Returns the sub-population definition</returns>
			public string ToXml()
			{
				// It is never written to portfolio XML, so collection XML never contains it.
				return string.Empty;
			}
			#endregion
			#region Interface IJSONTransformable
			/// <summary>
			/// Returns a JSON representation of this object.
			/// </summary>
			/// <param name="Adaptor">Adaptor used to convert the ASL script to CS or VB script. Can be null.</param>
			/// <returns>Returns a JSON representation of this object.</returns>
			public string ToJSON(ISyvonixScriptAdapator Adaptor)
			{
				JSONBuilder jsonBuilder = new JSONBuilder();
				jsonBuilder.OpenObject();
				jsonBuilder.Append("id", this.Id); 
				jsonBuilder.Append("name", this.Name); 
				jsonBuilder.Append("description", this.Description); 
				jsonBuilder.Append("md5", this.GetMD5());
				jsonBuilder.CloseObject();
				return jsonBuilder.ToString();
			}
			/// <summary>
			/// Returns a JSON representation of this object.
			/// </summary>
			/// <returns>Returns a JSON representation of this object.</returns>
			public string ToJSON(bool verbose)
			{
				ISyvonixScriptAdapator adaptor = null;
				if (verbose)
				{
					adaptor = SyvonixScriptAdaptorFactory.GetAdaptor();
				}
				return ToJSON(adaptor);
			}
			/// <summary>
			/// Returns a JSON representation of this object.
			/// </summary>
			/// <returns>Returns a JSON representation of this object.</returns>
			public string ToJSON()
			{
				return ToJSON(false);
			}
			#endregion
			#region Interface IDbObjectSharing
			public LorreLio.IUserSharingCollection GetSharings()
			{
				return UserSharingFactory.GetCollection();
			}
			public bool SaveSharing(LorreLio.IUserSharingBaseCollection collection)
			{
				return false;
			}
			public bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection)
			{
				return false;
			}
			#endregion
		}
		#endregion
		//********************************************************
		#region class SubPopulation
		/// <summary>
		///		This class implements the specific behavior for the sub-population
		///		<b>You MUST NOT try to use this class directly!!!</b>
		///		Instead you must use the class SubPopulationFactory
		/// </summary>
		[Serializable]
		class SubPopulation : DbObjectBase, ISubPopulation
		{
			#region tags and constants
			public const string XML_NAME = "Name";
			private const string XML_DESC = "Desc";
			private const string XML_SCRIPT = "Script";
			/// <summary>
			/// Ids at or below this value mark temporary sub-populations kept only in the analysis
			/// control.
			/// </summary>
			private const int FIRST_TEMP_SUBPOPULATION_ID = -10000;
			/// <summary>
			/// Stamped on every save as the definition format version.
			/// </summary>
			private const int LAST_VERSION = 53;
			#endregion
			#region data members
			private ISubPopulationGUIDefinition m_GUIDef;
			#endregion
			#region Interface Implementation
			/// <summary>
			/// Create a new sub-population
			/// </summary>
			public SubPopulation():base()
			{
				this.ObjectTypeName = OBJECT_TYPE;
				this.PermissionKey = "subPopulations";
				this.Init("AV_Survey_SubPopulations","SubPopulationId","Caption");
				InitGUIDef();
			}
			/// <summary>
			/// Load a sub-population using the ID
			/// </summary>
			/// <param name="SubPopulationId">The Id of the sub-population</param>
			public SubPopulation(int SubPopulationId)
				:base()
			{
				this.ObjectTypeName = OBJECT_TYPE;
				this.PermissionKey = "subPopulations";
				this.Init("AV_Survey_SubPopulations","SubPopulationId","Caption",SubPopulationId);
				if(m_MyLastException != null)
					return;
				InitGUIDef();
			}
			/// <summary>
			/// Create a new ISubPopulation
			/// </summary>
			/// <param name="Id">The ID of the sub-population</param>
			/// <param name="Name">The name</param>
			public SubPopulation(int Id, string Name)
				:base()
			{
				this.ObjectTypeName = OBJECT_TYPE;
				this.PermissionKey = "subPopulations";
				this.Init("AV_Survey_SubPopulations","SubPopulationId","Caption");
				// This builds a lightweight entry from a survey file list, with no GUI definition.
				// ApplyTo is set to 1 and the owner is the current user.
				this.m_MyDbObject["SubPopulationId"].Value = Id;
				this.m_MyDbObject["Caption"].Value = Name;
				this.m_MyDbObject["UserId"].Value = AppContext.GetUserId();
				this.m_MyDbObject["ApplyTo"].Value = 1;
				
			}
			/// <summary>
			/// Load a sub-population according a database object DbObjectComposite
			/// </summary>
			/// <param name="DBObject">The database object DbObjectComposite</param>
			public SubPopulation(DbObjectComposite DBObject)
				:base()
			{
				this.ObjectTypeName = OBJECT_TYPE;
				this.PermissionKey = "subPopulations";
				this.Init(DBObject);
				this.InitGUIDef();
			}
			/// <summary>
			/// Loads the subPopulation from an XML portfolio
			/// </summary>
			/// <param name="SurveyId">The id of survey</param>
			/// <param name="Node">The xml node which contains the definition</param>
			/// <param name="LoadingType">The type of loading, dynamic or static</param>
			public SubPopulation(int SurveyId, XmlNode Node, ePortfolioItemLoadingType LoadingType)
				:base()
			{
				this.ObjectTypeName = OBJECT_TYPE;
				this.PermissionKey = "subPopulations";
				LoadFromXml(SurveyId, Node,LoadingType);
			}
			/// <summary>
			/// Loads the subPopulation from an XML portfolio
			/// </summary>
			/// <param name="Node">The xml node which contains the definition</param>
			/// <param name="Context">The context of definition</param>
			/// <param name="Report">The report where to field errors</param>
			public SubPopulation (XmlNode Node,IXTabDefinitionContext Context,IPortfolioReport Report) : base()
			{
				this.ObjectTypeName = OBJECT_TYPE;
				this.PermissionKey = "subPopulations";
				LoadFromXml(Node,Context,Report);
			}
			/// <summary>
			/// Loads the sub-population form an XML portfolio.
			/// </summary>
			/// <param name="SurveyId">The id of survey</param>
			/// <param name="Node">The xml node which contains the definition</param>
			/// <param name="LoadingType">The type of loading, dynamic or static</param>
			private void LoadFromXml(int SurveyId, XmlNode Node, ePortfolioItemLoadingType LoadingType)
			{
				this.Init("AV_Survey_SubPopulations","SubPopulationId","Caption");
				if(Node.Name != XML_SUB_POPULATION)
				{
					this.m_MyLastException = new Exception("Incorrect tag name");
					return;
				}
				this.m_MyDbObject["SurveyId"].Value = SurveyId;
				XmlAttributeCollection atts = Node.Attributes;
				int SubPopulationId = Converter.GetXmlValue(0,atts[XML_ID]);
				Init("AV_Survey_SubPopulations","SubPopulationId","Caption",SubPopulationId);
				m_MyDbObject["SurveyId"].Value = SurveyId;
				InitGUIDef();
				/*
				 * We must test if this sub-population is dynamic.
				 * First we are loading a static portfolio, and it is possible
				 * tha the sub-population was already defined dynamically.
				 * If it's the case the object must have an Id greater > 0
				 * and must be NOT deleted
				 */
				if(LoadingType == ePortfolioItemLoadingType.Dynamic && Id != 0 && IsDeleted == false)
				{
					// If we are here it means it's dynamic and the object is
					// in the database, then no changes.
					return;
				}
				// The object must be static, and will be loaded always
				// and we will need to save our object in database only
				// in the case when the definition is different to 
				// the actual defintion
				// The boolean "bmustSave" indicates if we have to save
				// the new program in the database. Is equal to 
				// true if the definition is different
				bool bMustSave = false;
				this.m_MyDbObject["SubPopulationId"].Value = SubPopulationId;
				this.m_MyDbObject["Caption"].Value = Converter.GetXmlValue(Name,atts[XML_NAME]);
				this.m_MyDbObject["Description"].Value = Converter.GetXmlValue(Description,atts[XML_DESC]);
				for(int i=0;i<Node.ChildNodes.Count;++i)
				{
					if(Node.ChildNodes[i].Name == XML_SCRIPT)
					{
						// The type is compared as well, so a GUI item receiving a script is still
						// flagged as changed even when the texts match.
						if(Type != eSubPopulationType.Script || Script != Node.ChildNodes[i].InnerText)
						{
							bMustSave = true;
							this.m_MyDbObject[XML_SCRIPT].Value = Node.ChildNodes[i].InnerText;
							Type = eSubPopulationType.Script;
						}
					}
					else if(Node.ChildNodes[i].Name == SubPopulationGUIDefinition.XML_DEFINITION)
					{
						ISubPopulationGUIDefinition spd = new SubPopulationGUIDefinition(Node.ChildNodes[i],SurveyId);
						if(Type != eSubPopulationType.GUI || GUIDefinition.ToXml() != spd.ToXml())
						{
							bMustSave = true;
							m_GUIDef = spd;
							Type = eSubPopulationType.GUI;
						}
					}
				}
				// Setting the id to 0 makes the changed definition save as a new temporary item,
				// and the stored original stays untouched.
				if(bMustSave)
				{
					// We need to update the object
					m_MyDbObject["SubPopulationId"].Value = 0;
					this.Save(eSubPopulationSaveMethod.Temporary);
				}
			}
			/// <summary>
			/// Loads the subPopulation from an XML portfolio
			/// When we have to load a portfolio we NEVER load a static
			/// one, therefore the sub-population is always read, even
			/// it's dynamic, is not deleted and exists in database.
			/// </summary>
			/// <param name="Node">The xml node which contains the definition</param>
			/// <param name="Context">The context of definition</param>
			/// <param name="Report">The report where to field errors</param>
			private void LoadFromXml(XmlNode Node,IXTabDefinitionContext Context,IPortfolioReport Report)
			{
				this.Init("AV_Survey_SubPopulations","SubPopulationId","Caption");
				if(Node.Name != XML_SUB_POPULATION)
				{
					this.m_MyLastException = new Exception("Incorrect tag name");
					return;
				}
				this.m_MyDbObject["SurveyId"].Value = Context.SurveyId;
				this.InitGUIDef();
				XmlAttributeCollection atts = Node.Attributes;
				this.m_MyDbObject["Caption"].Value = Converter.GetXmlValue(Name,atts[XML_NAME]);
				Report.AppendTitle("Import sub-population " + Name);
				for(int i=0;i<Node.ChildNodes.Count;++i)
				{
					if(Node.ChildNodes[i].Name == XML_DESC)
						this.m_MyDbObject["Description"].Value = Node.ChildNodes[i].InnerText;
					else if(Node.ChildNodes[i].Name == XML_SCRIPT)
					{
						this.Type = eSubPopulationType.Script;
						Report.Append("The sub-population '" + Name + "' defined by script is not supported.");
					}
					else if(Node.ChildNodes[i].Name == SubPopulationGUIDefinition.XML_DEFINITION)
					{
						this.m_GUIDef = new SubPopulationGUIDefinition(Node.ChildNodes[i],SurveyId,Report);
						this.Type = eSubPopulationType.GUI;
					}
				}
				// We need to update the object
				this.m_MyDbObject["SubPopulationId"].Value = 0;
				this.m_MyDbObject["ApplyTo"].Value = Context.ApplyTo;
				this.m_MyDbObject["UserId"].Value = Context.UserId;
				this.Save();
				Report.Append("Creates new sub-population '" + Name + "'");

			}
			private void InitGUIDef()
			{
				m_GUIDef = new SubPopulationGUIDefinition(m_MyDbObject);
			}
			#endregion
			#region Interface ISubPopulation
			/// <summary>
			/// Gets or sets the id of survey
			/// </summary>
			public int SurveyId
			{
				get
				{
					return  this.m_MyDbObject["SurveyId"].ValueAsInt;
				}
				set
				{
					this.m_MyDbObject["SurveyId"].Value = value;
					((SubPopulationGUIDefinition)m_GUIDef).SetSurveyId(this.SurveyId);
				}
			}
			/// <summary>
			/// Gets or sets the type of sub-population
			/// </summary>
			public eSubPopulationType Type
			{
				get
				{
					return (eSubPopulationType) m_MyDbObject["SubPopulationType"].ValueAsInt;
				}
				set
				{
					m_MyDbObject["SubPopulationType"].Value = (int)value;
				}
			}
			/// <summary>
			/// Gets or sets the script of sub-population if
			/// it's defined by the script
			/// </summary>
			public string Script
			{
				get
				{
					return m_MyDbObject[XML_SCRIPT].ValueAsString;
					
				}
				set
				{
					m_MyDbObject[XML_SCRIPT].Value = value;
				}
			}
			/// <summary>
			/// Gets or sets the graphical user's interface object
			/// </summary>
			public ISubPopulationGUIDefinition GUIDefinition
			{
				get
				{
					return m_GUIDef;
				}
				set
				{
					m_GUIDef = value;
				}
			}
			/// <summary>
			/// Gets or sets the description
			/// </summary>
			public string Description
			{
				get {return this.m_MyDbObject["Description"].ValueAsString;}
				set {this.m_MyDbObject["Description"].Value = value;}
			}
			/// <summary>
			/// Saves the data in the database
			/// </summary>
			/// <param name="Owner">The owner</param>
			/// <returns>If return false then an error occured</returns>
			public bool Save(User Owner)
			{
				// Saving under another owner always makes a new row, because the id is reset to 0.
				m_MyDbObject["SubPopulationId"].Value = 0;
				m_MyDbObject["UserId"].Value = Owner.Id;
				return Save();
			}
			/// <summary>
			/// Saves the data in the database
			/// </summary>
			/// <returns>If return false then an error occured</returns>
			public bool Save(eSubPopulationSaveMethod method)
			{
				DorreVan.IAnalyse AVSHandle = AppContext.GetSyvonixVistaCtrl(this.m_MyDbObject["SurveyId"].ValueAsInt);
				
				// This is captured before any save, because base.Save assigns the id. Default
				// sharings are written only for newly created rows.
				bool bNew = this.Id == 0;

				//*****************************************
				if (this.Type == eSubPopulationType.GUI)	
				{
					// We need to convert the integers into QuestionId
					// for the GUI definition
					this.m_MyDbObject["Logic12"].Value = (int)this.m_GUIDef.Logic12;
					this.m_MyDbObject["Logic14"].Value = (int)this.m_GUIDef.Logic14;
					this.m_MyDbObject["Logic34"].Value = (int)this.m_GUIDef.Logic34;
					// The GUI definition always has exactly four condition slots. The database
					// columns QuestionId1..4, TypeSel1..4 and arrSel1..4 are 1-based.
					for(int i=0;i<4;++i)
					{
						int nQuestionId = this.m_GUIDef[i].QuestionId;
						string StrKey = string.Empty;
						// A QuestionId of -1 marks an empty slot. It is stored as an empty key and
						// needs no control lookup.
						if(nQuestionId >= 0)
						{
							if(AVSHandle == null)
							{
								this.m_MyLastException = new Exception("Cannot initiliaze the SyvonixVistaCtrl");
								return false;
							}
							object objKey = null;
							// Question ids are survey-local, so the question key is stored
							// instead. This lets the row be reloaded after ids change.
							AVSHandle.GetKeyFromQuestion(nQuestionId,out objKey);
							if(objKey == null)
							{
								this.m_MyLastException = new Exception("Cannot obtain the key of question");
								return false;
							}
							StrKey = objKey.ToString();
						}
						this.m_MyDbObject[String.Format("QuestionId{0}",i+1)].Value = StrKey;
						this.m_MyDbObject[String.Format("TypeSel{0}",i+1)].Value = this.m_GUIDef[i].ConditionType;
						this.m_MyDbObject[String.Format("arrSel{0}",i+1)].Value = this.m_GUIDef[i].GetEntryCodesSelection();
					}
				}
				//*****************************************

				this.m_MyDbObject["Version"].Value = LAST_VERSION;
				// UserId 0 means the object has no owner yet, so the current application user is
				// used.
				User VoUser = m_MyDbObject["UserId"].ValueAsInt==0?AppContext.GetUser():new User(m_MyDbObject["UserId"].ValueAsInt);
				if(VoUser.IsVirtual == false && method != eSubPopulationSaveMethod.Temporary)
				{
					// A temporary object that is made permanent has its temporary copy removed
					// first, and its id is reset to 0 so that base.Save inserts a new row.
					if(this.Id <= FIRST_TEMP_SUBPOPULATION_ID && method == eSubPopulationSaveMethod.TemporaryToPermanent)
					{
						this.DeleteTemporary();
						this.m_MyDbObject["SubPopulationId"].Value = 0;
					}
					// Negative ids that are still above the temporary range skip the database
					// save. Only ids 0 or more are written to the table.
					if(this.Id >=0 && base.Save()==false)
						return false;
				}
				/*
				 * Now we save the sub-population to the SyvonixVistaCtrl
				 */
				int UserId = CreatedBy;
				if(UserId==0)
					UserId = VoUser.Id;
				DorreVan.SubPopulation spl = new DorreVan.SubPopulation();
				spl.lId = Id;
				spl.strName = Name;
				spl.strDescription = Description;
				spl.nType = (short)Type;
				spl.lOwnerId = UserId;
				spl.nApplyTo = (short)ApplyTo;
				spl.strScript = Script;
				spl.nLogic12 = (short) GUIDefinition.Logic12;
				spl.nLogic14 = (short) GUIDefinition.Logic14;
				spl.nLogic34 = (short) GUIDefinition.Logic34;
				spl.nQuestion1 = GUIDefinition[0].QuestionId;
				spl.nSelectionType1 = (short) GUIDefinition[0].ConditionType;
				spl.strSelection1 = GUIDefinition[0].GetIndexesSelection();

				spl.nQuestion2 = GUIDefinition[1].QuestionId;
				spl.nSelectionType2 = (short) GUIDefinition[1].ConditionType;
				spl.strSelection2 = GUIDefinition[1].GetIndexesSelection();

				spl.nQuestion3 = GUIDefinition[2].QuestionId;
				spl.nSelectionType3 = (short) GUIDefinition[2].ConditionType;
				spl.strSelection3 = GUIDefinition[2].GetIndexesSelection();

				spl.nQuestion4 = GUIDefinition[3].QuestionId;
				spl.nSelectionType4 = (short)GUIDefinition[3].ConditionType;
				spl.strSelection4 = GUIDefinition[3].GetIndexesSelection();
				// Save the SubPopulation...
				int nSubPopulationId = 0;
				// Virtual users, explicit temporary saves and ids already in the temporary range
				// all go to the control as temporary items. Any earlier temporary copy is deleted
				// first so there is never a duplicate.
				if(VoUser.IsVirtual || method == eSubPopulationSaveMethod.Temporary || Id <= FIRST_TEMP_SUBPOPULATION_ID)
				{
					if(AVSHandle == null)
					{
						this.m_MyLastException = new Exception("Cannot initiliaze the SyvonixVistaCtrl");
						return false;
					}
					if(Id != 0)
						DeleteTemporary();
					nSubPopulationId = AVSHandle.CreateTemporarySubPopulation(spl);
				}else
				{
					IAVSReplicableCommand Cmd = AppContext.GetAVSReplicableCommand();
					TalraRel S = SurveyFactory.GetSurvey(this.SurveyId);
					nSubPopulationId = Cmd.ReloadSubPopulation(S,spl);
				}
				// Results from CreateTemporarySubPopulation or ReloadSubPopulation fall in three
				// ranges: -9999..-1 is an error code, -10000 and below is a temporary id, and 0 or
				// more counts as success.
				if(nSubPopulationId > FIRST_TEMP_SUBPOPULATION_ID && nSubPopulationId < 0)
				{
					m_MyLastException = new Exception("Cannot save the sub-population using the SyvonixVistaCtrl, the code error is "
						+ nSubPopulationId + ". " + AVSHandle.LastError);
					return false;
				}
				// Temporary ids are kept in the object and stored through SaveTemporary instead of
				// the main table.
				if(nSubPopulationId <= FIRST_TEMP_SUBPOPULATION_ID) // It's a temporary saved
				{
					m_MyDbObject["SubPopulationId"].Value = nSubPopulationId;
					return this.SaveTemporary();
				}else
				{
					if(this.Id > 0)
					{
						// A new permanent row gets the owner's default sharing for this survey.
						if(bNew == true)
						{
							IUserSharingBaseCollection shrcol = UserSharingFactory.GetDefaultSharingCollection(
								VoUser,this.SurveyId).ToCollectionBase();
							this.SaveSharing(shrcol,SurveyId,false);
						}
					}
					return true;
				}
			}
			/// <summary>
			/// This method returns a <b>Boolean</b> collection which represents the interviews accepted by sub-population
			/// </summary>
			/// <returns>An array of boolean objects if OK, otherwise null</returns>
			public object[] ToBooleanInterviews()
			{
				// This needs the survey's analysis control. If the control cannot be created,
				// LastException is set and null is returned.
				DorreVan.IAnalyse avsCtrl = AppContext.GetSyvonixVistaCtrl(m_MyDbObject["SurveyId"].ValueAsInt);
				if(avsCtrl == null)
				{
					m_MyLastException = new Exception("Cannot initiliaze the SyvonixVistaCtrl");
					return null;
				}
				string strScript = Script;
				// GUI definitions are turned into a script, using the empty version so no header
				// is added.
				if(Type == eSubPopulationType.GUI)
				{
					strScript = GUIDefinition.ToScript();
				}
				object objOutput = null;
				object objErrorNumber = null,objValue=null,objAmount=null,objRet=null;
				avsCtrl.RunScript(strScript,out objOutput,out objErrorNumber,
					out objValue,out objAmount,out objRet);
				// A non-zero error from RunScript is recorded and null is returned.
				if(objErrorNumber != null)
				{
					int error = (int) objErrorNumber;
					if(error != 0)
					{
						m_MyLastException = new Exception("Cannot run the script the error code is:" + error);
						return null;
					}
				}
				return (object[]) objRet;

			}
			/// <summary>
			/// Returns the definition of script using an argument
			/// </summary>
			/// <param name="version">The version of scripting language. The format is "1.0"</param>
			/// <returns>Returns the definition of script</returns>
			public string ToScript(string version)
			{
				string strOut = string.Empty;
				if(this.Type == eSubPopulationType.Script)
				{
					strOut = this.Script;
					// A header is added only when the script has none, so a script that already
					// has one is never given a second.
					if(strOut.IndexOf("'#askiascript -") == -1)
						strOut = "'#askiascript -script -v" + version + "\r\n" + strOut;
				}
				else
				{
					// SyvonixScript 1.0 is used for the GUI definition for backward compatibility
					strOut = this.m_GUIDef.ToScript("1.0");
				}
				return strOut;
			}
			/// <summary>
			/// Creates a new sub-population according to the definition
			/// </summary>
			/// <param name="adaptor">Indicates where to copy the object</param>
			/// <param name="report">The report where to filed the action</param>
			/// <returns>Return the new collection if OK, otherwise null=Error</returns>
			public ISubPopulation CopyTo(ISyvonixScriptAdapator adaptor, IPortfolioReport report)
			{
				// Without a target survey nothing can be translated, so the error is reported and
				// null is returned.
				if(adaptor.TargetSurvey == null)
				{
					this.m_MyLastException = new Exception("The TargetSurvey in the Adaptor was not defined");
					report.AppendTitle("Copy of the sub-population error");
					report.Append(m_MyLastException.Message);
					return null;
				}
				report.AppendTitle("Copy the sub-population '" + Name + "' in the survey '" + adaptor.TargetSurvey.Name + "'...");
				DbObjectComposite dbobj = new DbObjectComposite("AV_Survey_SubPopulations","SubPopulationId","Caption");
				dbobj["Caption"].Value = Name;
				dbobj["SubPopulationType"].Value = this.m_MyDbObject["SubPopulationType"].Value;
				dbobj["Logic12"].Value = m_MyDbObject["Logic12"].Value;
				dbobj["Logic34"].Value = m_MyDbObject["Logic34"].Value;
				dbobj["Logic14"].Value = m_MyDbObject["Logic14"].Value;
				dbobj["ApplyTo"].Value = m_MyDbObject["ApplyTo"].Value;
				dbobj["Description"].Value = m_MyDbObject["Description"].Value;
				dbobj["Version"].Value = m_MyDbObject["Version"].Value;
				dbobj["SurveyId"].Value = adaptor.TargetSurvey.Id;
				if(Type == eSubPopulationType.GUI)
				{
					// We need to translate all QuestionId in the new values
					// according to the new survey
					for(int i=0;i<4;++i)
					{
						string StrKey = m_MyDbObject[String.Format("QuestionId{0}",i+1)].ValueAsString;
						if(StrKey != string.Empty)
						{
							// Question keys are mapped to the target survey. If any key fails, the
							// whole copy is abandoned.
							string StrNewKey = adaptor.ToTargetKey(StrKey);
							if(StrNewKey == string.Empty)
							{
								if(adaptor.LastException != null)
									report.Append("Error during the translation: " + adaptor.LastException.Message);
								else
									report.Append("Unknown error during the translation");
								return null;
							}
							dbobj[String.Format("QuestionId{0}",i+1)].Value = StrNewKey;
						}
						dbobj[String.Format("TypeSel{0}",i+1)].Value = m_MyDbObject[String.Format("TypeSel{0}",i+1)].Value;
						dbobj[String.Format("arrSel{0}",i+1)].Value = m_MyDbObject[String.Format("arrSel{0}",i+1)].Value;
					}
				}
				else
				{
					// We need to translate the script if it exists
					string strTranslated = adaptor.ToTargetSurvey(Script);
					// An empty translation is treated as failure, so an empty script also aborts
					// the copy.
					if(strTranslated == string.Empty)
					{
						if(adaptor.LastException != null)
							report.Append("Error during the script translation: " + adaptor.LastException.Message);
						else
							report.Append("Unknown error during the script translation");
						return null;
					}
					dbobj[XML_SCRIPT].Value = strTranslated;
				}
				ISubPopulation spl = new SubPopulation(dbobj);
				eSubPopulationSaveMethod method = eSubPopulationSaveMethod.Implicit;
				// A temporary source (negative id) is copied as a temporary item too.
				if(Id < 0)
					method= eSubPopulationSaveMethod.Temporary;
				if(spl.Save(method))
				{
					report.Append("Import of the sub-population '" + spl.Name + "' was sucessfully done");
					return spl;
				}
				else
				{
					report.Append("Cannot save the sub-population '" + spl.Name + "'");
					if(spl.LastException != null)
						report.Append(spl.LastException.Message);
					return null;
				}
			}
			#endregion
			#region DbObjectBase
			protected override bool CanSave()
			{
				// Saving is refused when a same-named item risks duplication, or when the user
				// cannot edit a shared item.
				if(IsRiskOfDuplicate(SurveyId)==true)
					return false;
				if (CanEditSharingItem(SurveyId,false)==false)
					return false;
				return base.CanSave ();
			}
			protected override bool CanDelete()
			{
				if (CanDeleteSharingItem(SurveyId,false)==false)
					return false;
				return base.CanDelete ();
			}
			public override bool Save()
			{
				return Save(eSubPopulationSaveMethod.Implicit);
			}
			protected override bool DeleteTemporary()
			{
				// The control's copy is removed only when a control is available. The base cleanup
				// runs in either case.
				DorreVan.IAnalyse AVSHandle = AppContext.GetSyvonixVistaCtrl(this.m_MyDbObject["SurveyId"].ValueAsInt);
				if(AVSHandle!=null)
					AVSHandle.DeleteSubPopulation(this.Id);
				return base.DeleteTemporary();
			}
			#endregion
			#region Interface IXMLTransformable
			/// <summary>
			/// Returns the sub-population definition in xml format
			/// </summary>
			/// <returns>Returns the sub-population definition</returns>
			public string ToXml()
			{
				StringBuilder strXML = new StringBuilder();
				strXML.Append("<" + XML_SUB_POPULATION);
				strXML.Append(Converter.GetXmlAttribute(XML_ID,Id));
				strXML.Append(Converter.GetXmlAttribute(XML_NAME,Name));
				strXML.Append(Converter.GetXmlAttribute(XML_DESC,Description));
				strXML.Append(">");
				if(Type == eSubPopulationType.Script)
				{
					strXML.Append("<" + XML_SCRIPT + ">");
					// The script is encoded so characters in it cannot break the surrounding XML.
					strXML.Append(Converter.HTMLEncode(Script));
					strXML.Append("</" + XML_SCRIPT + ">");
				}else
				{
					strXML.Append(GUIDefinition.ToXml());
				}
				strXML.Append("</" + XML_SUB_POPULATION + ">");
				return strXML.ToString();
			}
			#endregion
			#region Interface IJSONTransformable
			/// <summary>
			/// Returns a JSON representation of this object.
			/// </summary>
			/// <param name="Adaptor">Adaptor used to convert the ASL script to CS or VB script. Can be null.</param>
			/// <returns>Returns a JSON representation of this object.</returns>
			public string ToJSON(ISyvonixScriptAdapator Adaptor)
			{
				JSONBuilder jsonBuilder = new JSONBuilder();
				jsonBuilder.OpenObject();
				jsonBuilder.Append("id", this.Id);
				jsonBuilder.Append("name", this.Name);
				jsonBuilder.Append("description", this.Description);
				jsonBuilder.Append("md5", this.GetMD5());
				jsonBuilder.Append("permission", this.GetPermission(SurveyId,false));
				jsonBuilder.Append("resharing", this.GetResharingPermission(SurveyId,false));
				if (Adaptor != null)
				{
					// The definition is added only in verbose mode, which is when an adaptor is
					// present.
					jsonBuilder.Append("definition", Adaptor.Beautify(ToScript("1.0")));
				}
				jsonBuilder.CloseObject();
				return jsonBuilder.ToString();
			}
			/// <summary>
			/// Returns a JSON representation of this object.
			/// </summary>
			/// <returns>Returns a JSON representation of this object.</returns>
			public string ToJSON(bool verbose)
			{
				ISyvonixScriptAdapator adaptor = null;
				if (verbose)
				{
					adaptor = SyvonixScriptAdaptorFactory.GetAdaptor();
				}
				return ToJSON(adaptor);
			}
			/// <summary>
			/// Returns a JSON representation of this object.
			/// </summary>
			/// <returns>Returns a JSON representation of this object.</returns>
			public string ToJSON()
			{
				return ToJSON(false);
			}
			#endregion
			#region Interface IDbObjectSharing
			public LorreLio.IUserSharingCollection GetSharings()
			{
				return GetSharings(SurveyId,false);
			}
			public bool SaveSharing(LorreLio.IUserSharingBaseCollection collection)
			{
				return SaveSharing(collection,SurveyId,false);
			}
			public bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection)
			{
				return DeleteSharing(collection,SurveyId,false);
			}
			#endregion
		}
		#endregion
		//********************************************************
		#region class SubPopulationGUIDefinition
		/// <summary>
		///		This class implements the specific behavior for the sub-population
		///		graphical user's interface definition
		///		<b>You MUST NOT try to use this class directly!!!</b>
		/// </summary>
		[Serializable]
		class SubPopulationGUIDefinition : ISubPopulationGUIDefinition
		{
			#region tags
			public const string XML_DEFINITION = "Logic";
			private const string XML_LOGIC12 = "L12";
			private const string XML_LOGIC34 = "L34";
			private const string XML_LOGIC14 = "L14";
			#endregion
			#region data members
			private System.Collections.ArrayList m_arrCondition;
			private eSubPopulationLogic m_nLogic12 = eSubPopulationLogic.AND;
			private eSubPopulationLogic m_nLogic14 = eSubPopulationLogic.AND;
			private eSubPopulationLogic m_nLogic34 = eSubPopulationLogic.AND;
			#endregion
			#region Interface Implementation
			/// <summary>
			/// Create a new object
			/// </summary>
			public SubPopulationGUIDefinition(DbObjectComposite DBObject)
			{
				this.m_nLogic12 = (eSubPopulationLogic) DBObject["Logic12"].ValueAsInt;
				this.m_nLogic14 = (eSubPopulationLogic) DBObject["Logic14"].ValueAsInt;
				this.m_nLogic34 = (eSubPopulationLogic) DBObject["Logic34"].ValueAsInt;
				DorreVan.Analyse Ctrl = null;
				int questId = DBObject["SurveyId"].ValueAsInt;
				// The control is needed only for stored objects, because it turns saved question
				// keys back into ids.
				if(DBObject.Id != 0)
				{
					Ctrl = AppContext.GetSyvonixVistaCtrl(questId);
				}
				m_arrCondition = new System.Collections.ArrayList();
				for(int i=0;i<4;++i)
					m_arrCondition.Add(new SubPopulationGUICondition(questId,i,DBObject,Ctrl));
			}
			/// <summary>
			/// Constructor of the class
			/// </summary>
			/// <param name="Node">The node to load</param>
			public SubPopulationGUIDefinition(XmlNode Node,int SurveyId)
			{
				// When the tag is wrong the condition list stays null. ToScript then returns
				// empty, while other members will fail.
				if(Node.Name != SubPopulationGUIDefinition.XML_DEFINITION)
					return;
				XmlAttributeCollection atts = Node.Attributes;
				m_nLogic12 = (eSubPopulationLogic) Converter.GetXmlValue((int)m_nLogic12,atts[XML_LOGIC12]);
				m_nLogic14 = (eSubPopulationLogic) Converter.GetXmlValue((int)m_nLogic14,atts[XML_LOGIC14]);
				m_nLogic34 = (eSubPopulationLogic) Converter.GetXmlValue((int)m_nLogic34,atts[XML_LOGIC34]);
				m_arrCondition = new System.Collections.ArrayList();
				for(int i=0;  i<4; ++i)
					m_arrCondition.Add(new SubPopulationGUICondition(i,SurveyId));
				for(int i=0;i<Node.ChildNodes.Count;++i)
				{
					XmlNode NodeChild = Node.ChildNodes[i];
					if(NodeChild.Name == SubPopulationGUICondition.XML_CONDITION)
					{
						XmlAttributeCollection attsChild = NodeChild.Attributes;
						// The ID attribute is 1-based. A value outside 1..4 makes this indexer
						// throw.
						int nIndex = Converter.ToInt(attsChild[SubPopulationGUICondition.XML_ID].Value)-1;
						m_arrCondition[nIndex] = new SubPopulationGUICondition(SurveyId,nIndex,NodeChild);
					}
				}
			}
			/// <summary>
			/// Constructor of the class by loading an old portfolio
			/// </summary>
			/// <param name="Node">The node to load</param>
			public SubPopulationGUIDefinition(XmlNode Node,int SurveyId,IPortfolioReport Report)
			{
				if(Node.Name != SubPopulationGUIDefinition.XML_DEFINITION)
					return;
				XmlAttributeCollection atts = Node.Attributes;
				m_nLogic12 = (eSubPopulationLogic) Converter.GetXmlValue((int)m_nLogic12,atts[XML_LOGIC12]);
				m_nLogic14 = (eSubPopulationLogic) Converter.GetXmlValue((int)m_nLogic14,atts[XML_LOGIC14]);
				m_nLogic34 = (eSubPopulationLogic) Converter.GetXmlValue((int)m_nLogic34,atts[XML_LOGIC34]);
				m_arrCondition = new System.Collections.ArrayList();
				for(int i=0;  i<4; ++i)
					m_arrCondition.Add(new SubPopulationGUICondition(i,SurveyId));
				for(int i=0;i<Node.ChildNodes.Count;++i)
				{
					XmlNode NodeChild = Node.ChildNodes[i];
					// The older portfolio format names conditions Condition0..3, 0-based, and
					// identifies questions by shortcut instead of key.
					if(NodeChild.Name == "Condition0")
					{
						m_arrCondition[0] = new SubPopulationGUICondition(SurveyId,0,NodeChild,Report);
					}else if(NodeChild.Name == "Condition1")
					{
						m_arrCondition[1] = new SubPopulationGUICondition(SurveyId,1,NodeChild,Report);
					}else if(NodeChild.Name == "Condition2")
					{
						m_arrCondition[2] = new SubPopulationGUICondition(SurveyId,2,NodeChild,Report);
					}else if(NodeChild.Name == "Condition3")
					{
						m_arrCondition[3] = new SubPopulationGUICondition(SurveyId,3,NodeChild,Report);
					}
				}
			}
			#endregion
			#region Interface ISubPopulationGUIDefinition
			/// <summary>
			/// Thes item accessor of ISubPopulationGUICondition objects
			/// </summary>
			public ISubPopulationGUICondition this [int index]
			{
				get
				{
					return (ISubPopulationGUICondition) this.m_arrCondition[index];
				}
				set
				{
					this.m_arrCondition[index] = value;
				}
			}
			/// <summary>
			/// Property which determines if logic AND or OR applies on this condition
			/// </summary>
			public eSubPopulationLogic Logic12
			{
				get
				{
					return this.m_nLogic12;
				}
				set
				{
					this.m_nLogic12 = value;
				}
			}
			/// <summary>
			/// Property which determines if logic AND or OR applies on this condition
			/// </summary>
			public eSubPopulationLogic Logic14
			{
				get
				{
					return this.m_nLogic14;
				}
				set
				{
					this.m_nLogic14 = value;
				}
			}
			/// <summary>
			/// Property which determines if logic AND or OR applies on this condition
			/// </summary>
			public eSubPopulationLogic Logic34
			{
				get
				{
					return this.m_nLogic34;
				}
				set
				{
					this.m_nLogic34 = value;
				}
			}
			/// <summary>
			/// Returns the script for the sub-population
			/// </summary>
			/// <returns>Returns the script</returns>
			public string ToScript()
			{
				return ToScript(string.Empty);
			}
			/// <summary>
			/// Returns the script for the sub-population according to the version
			/// </summary>
			/// <returns>Returns the script</returns>
			public string ToScript(string Version)
			{
				// We check that our arrays are defined
				if(this.m_arrCondition == null)
					return string.Empty;
				string strCond1 = this[0].ToScript(Version);
				string strLogicCondition12 = 
					this.Logic12 == eSubPopulationLogic.AND?"AND":"OR";
				string strCond2 = this[1].ToScript(Version);
				string strLogicCondition14 =
					this.Logic14 == eSubPopulationLogic.AND?"AND":"OR";
				string strCond3 = this[2].ToScript(Version);
				string strLogicCondition34 = 
					this.Logic34 == eSubPopulationLogic.AND?"AND":"OR";
				string strCond4 = this[3].ToScript(Version);
				string strOut12 = strCond1;
				if(strCond1.Length != 0 &&
					strCond2.Length != 0)
				{
					strOut12 = String.Format("{0} {1} {2}",strCond1,
						strLogicCondition12,strCond2);
				}
				else if(strCond1.Length == 0)
					strOut12 = strCond2;
				// strOut12 is wrapped only when conditions 1 or 2 give an expression, so the
				// 1-4 join below runs only when both sides are present.
				if(strOut12.Length != 0)
					strOut12 = "(" + strOut12 + ")";
				string strOut34 = strCond3;
				if(strCond3.Length != 0 &&
					strCond4.Length != 0)
				{
					strOut34 = String.Format("{0} {1} {2}",strCond3,
						strLogicCondition34,strCond4);

				}
				else if(strCond3.Length == 0)
					strOut34 = strCond4;
				// Only conditions 3 and 4 get their own parentheses, and only when joined to 1-2.
				// Example: c1="(A)", c2 empty, c3="(B)", c4="(C)" gives "(((A)) AND ((B) AND
				// (C)))" with AND logic.
				string strOut1234 = strOut12;
				if(strOut12.Length != 0 &&
					strOut34.Length != 0)
				{
					strOut34 = "(" + strOut34 + ")";
					strOut1234 = "(" + String.Format("{0} {1} {2}",
						strOut12,strLogicCondition14,strOut34) + ")";
				}
				else if(strOut12.Length == 0)
					strOut1234 = strOut34;
				// Only the "1.0" version gets the GUI header line. An empty version returns the
				// bare expression.
				if(Version == "1.0")
					strOut1234 = "'#askiascript -gui -v1.0\r\n" + strOut1234;
				return strOut1234;
			}
			public void SetSurveyId(int SurveyId)
			{
				for(int i=0;i<m_arrCondition.Count;++i)
				{
					((SubPopulationGUICondition)m_arrCondition[i]).SetSurveyId(SurveyId);
				}
			}
			#endregion
			#region Interface IXMLTransformable
			/// <summary>
			/// Gets the XML definition
			/// </summary>
			/// <returns>The string of XML definition</returns>
			public string ToXml()
			{
				StringBuilder strXML = new StringBuilder();
				strXML.Append("<" + SubPopulationGUIDefinition.XML_DEFINITION);
				strXML.Append(Converter.GetXmlAttribute(XML_LOGIC12,(int)Logic12));
				strXML.Append(Converter.GetXmlAttribute(XML_LOGIC34,(int)Logic34));
				strXML.Append(Converter.GetXmlAttribute(XML_LOGIC14,(int)Logic14));
				strXML.Append(">");
				for(int i=0;i<4;++i)
					strXML.Append(this[i].ToXml());
				strXML.Append("</" + SubPopulationGUIDefinition.XML_DEFINITION + ">");
				return strXML.ToString();
			}
			#endregion
		}
		#endregion
		//********************************************************
		#region class SubPopulationGUICondition
		/// <summary>
		///		This class implements the specific behavior for the sub-population
		///		graphical user's interface condition
		///		<b>You MUST NOT try to use this class directly!!!</b>
		/// </summary>
		[Serializable]
		class SubPopulationGUICondition : ISubPopulationGUICondition
		{
			#region tags
			public const string XML_CONDITION = "Condition";
			/// <summary>
			/// The name of attribute whic contains the 
			/// the order in the ISubPopulationGUIDefinition
			/// collection
			/// </summary>
			public const string XML_ID = "ID";
			private const string XML_QUESTION = "Question";
			private const string XML_QUESTION_KEY = "QuestionKey";
			private const string XML_TYPE = "Type";
			private const string XML_VALUES = "Values";
			#endregion
			#region data members
			private int m_nSurveyId;
			private int m_nIndex;
			private int m_nQuestionId = -1;
			private int m_nConditionType = -1;
			/// <summary>
			/// The unique identifier of entry codes
			/// </summary>
			private string m_strSelectionsEntryCodes = string.Empty;
			/// <summary>
			/// The indexes 
			/// </summary>
			private string m_strSelectionsIndexes = string.Empty;
			#endregion
			#region Interface implementation
			/// <summary>
			/// Create a new object
			/// </summary>
			public SubPopulationGUICondition(int SurveyId,int Index,DbObjectComposite DBObject,
				DorreVan.Analyse AVSCtrl)
			{
				this.Init(SurveyId,Index);
				// Unsaved rows or a missing control leave the condition empty, with QuestionId -1.
				if(DBObject.Id == 0 || AVSCtrl == null)
					return;
				// m_nIndex is already 1-based, so it matches the QuestionIdN column names.
				string strKey = DBObject[String.Format("QuestionId{0}",this.m_nIndex)].ValueAsString;
				object objId = null;
				AVSCtrl.GetQuestionFromKey(strKey,out objId);
				if(objId == null)
					return;
				this.m_nQuestionId = (int)objId;
				this.m_nConditionType = DBObject[String.Format("TypeSel{0}",this.m_nIndex)].ValueAsInt;
				this.m_strSelectionsEntryCodes = DBObject[String.Format("arrSel{0}",this.m_nIndex)].ValueAsString;
			}
			/// <summary>
			/// Create a new object from a node XML
			/// </summary>
			/// <param name="Node">The node where the object is defined</param>
			public SubPopulationGUICondition(int SurveyId,int Index,XmlNode Node)
			{
				this.Init(SurveyId,Index);
				// Survey id 0 means no survey is available to resolve keys, so the condition is
				// left empty.
				if(this.m_nSurveyId == 0)
					return;
				DorreVan.Analyse avsCtrl= AppContext.GetSyvonixVistaCtrl(this.m_nSurveyId);
				if(avsCtrl == null)
					return;
				XmlAttributeCollection atts = Node.Attributes;
				string strKey = Converter.GetXmlValue(string.Empty,atts[XML_QUESTION_KEY]);
				if(strKey == string.Empty)
					return;
				object objId=null;
				avsCtrl.GetQuestionFromKey(strKey,out objId);
				if(objId == null)
					return;
				this.m_nQuestionId = (int)objId;
				this.m_nConditionType = Converter.GetXmlValue(this.m_nConditionType,atts[XML_TYPE]);
				this.m_strSelectionsEntryCodes = Converter.GetXmlValue(this.m_strSelectionsEntryCodes,atts[XML_VALUES]);
			}
			/// <summary>
			/// Create a new object from a node XML
			/// </summary>
			/// <param name="Node">The node where the object is defined</param>
			public SubPopulationGUICondition(int SurveyId,int Index,XmlNode Node,IPortfolioReport Report)
			{
				this.Init(SurveyId,Index);
				if(this.m_nSurveyId == 0)
					return;
				if(Node.Attributes[XML_QUESTION]==null || Node.Attributes[XML_TYPE]==null)
					return;
				string strQShortcut = Node.Attributes[XML_QUESTION].Value;
				if(strQShortcut == string.Empty)
				{
					Report.Append("The shortcut of question is empty, cannot create the condition for the sub-population");
					return;
				}
				IQuestion Q = QuestionFactory.GetQuestionByShortcut(strQShortcut);
				if(Q==null)
				{
					Report.Append("Cannot found the question with the shortcut '" + strQShortcut +
						"' into the condition of sub-population");
					return;
				}
				m_nQuestionId = Q.Id;
				this.m_nConditionType = Converter.GetXmlValue(this.m_nConditionType,Node.Attributes[XML_TYPE]);
				// This old format stores entry codes, so the indexes are rebuilt from them
				// straight away.
				this.m_strSelectionsEntryCodes = Converter.GetXmlValue(this.m_strSelectionsIndexes,Node.Attributes[XML_VALUES]);
				// Now reload indexes indexes because loaded from Node were entry code
				this.ReloadIndexes();
			}
			/// <summary>
			/// Create a new object
			/// </summary>
			/// <param name="Index">The index in the sub-population definition</param>
			public SubPopulationGUICondition(int SurveyId,int Index)
			{
				this.Init(SurveyId,Index);
			}
			/// <summary>
			/// Initiliaze the data members
			/// </summary>
			/// <param name="Index">The 0-based index that we must transform 
			/// in a 1-based</param>
			private void Init(int SurveyId,int Index)
			{
				m_nSurveyId = SurveyId;
				// Stored 1-based so it lines up with the column suffixes and the XML ID attribute.
				m_nIndex = Index + 1;
			}
			/// <summary>
			/// Gets or sets the ID of question for which the condition applies 
			/// </summary>
			public int QuestionId
			{
                get
                {
                    return this.m_nQuestionId;
                }
				set
				{
					this.m_nQuestionId = value;
				}
			}
			/// <summary>
			/// Gets or sets the condition type of Sub-population
			/// </summary>
			public int ConditionType
			{
				get
				{
					return this.m_nConditionType;
				}
				set
				{
					this.m_nConditionType = value;
				}
			}
			/// <summary>
			/// Gets the selections with the unique identifier for entry codes
			/// </summary>
			/// <returns>Returns the selections</returns>
			public string GetEntryCodesSelection()
			{
				// Each selection form is derived lazily from the other, and only when it is
				// missing.
				if(m_strSelectionsEntryCodes == string.Empty && 
					this.m_strSelectionsIndexes != string.Empty)
				{
					// We need to convert the indexes into codes
					ReloadEntryCodes();
				}
				return this.m_strSelectionsEntryCodes;
			}
			/// <summary>
			/// Gets the selections with indexes where indexes must be separated by a semi colone
			/// </summary>
			/// <returns>Returns the string of selections</returns>
			public string GetIndexesSelection()
			{
				if(m_strSelectionsEntryCodes != string.Empty && 
					m_strSelectionsIndexes == string.Empty)
				{
					// We need to convert the codes into indexes
					ReloadIndexes();
				}
				return this.m_strSelectionsIndexes;
			}
			/// <summary>
			/// This method converts the selections to entry codes and fill the m_strSelectionsEntryCodes
			/// data member.
			/// </summary>
			private void ReloadEntryCodes()
			{
				IQuestion Question = QuestionFactory.GetQuestion();
				Question.Id = this.m_nQuestionId;
				Question.Refresh();
				// Open questions keep the raw selection text unchanged.
				m_strSelectionsEntryCodes = m_strSelectionsIndexes;
				if(Question.IsClosed()==false)
				{
					return;
				}
				// We need to split the indexes and convert them into codes
				string[] strings = m_strSelectionsIndexes.Split(';');
				string strCodes = string.Empty;
				for(int i=0;i<strings.Length;++i)
				{
					// Indexes without a response or with an empty entry code are dropped. Example:
					// "0;2" with codes "a" and "" gives "a".
					IResponse resp = Question.Responses[  Converter.ToInt(strings[i])  ];
					if(resp != null)
					{
						string code = resp.EntryCode;
						if(code==string.Empty)
							continue;
						if(strCodes != string.Empty)
							strCodes += ";";
						strCodes += code;
					}
				}
				m_strSelectionsEntryCodes = strCodes;
			}
			private void ReloadIndexes()
			{
				IQuestion Question = QuestionFactory.GetQuestion();
				Question.Id = this.m_nQuestionId;
				Question.Refresh();
				this.m_strSelectionsIndexes = m_strSelectionsEntryCodes;
				if(Question.IsClosed()==false)
				{
					return;
				}
				// We need to split the codes and convert them into indexes
				string[] strings = m_strSelectionsEntryCodes.Split(';');
				string strIdxs = string.Empty;
				for(int i=0;i<strings.Length;++i)
				{
					// Codes that match no response are skipped, so unknown codes vanish from the
					// index list.
					IResponse resp = Question.Responses.GetFromUniqueIdentifier(strings[i]);
					if(resp != null)
					{
						int nIndex = Question.Responses.IndexOf(resp);
						if(nIndex == -1)
							continue;
						if(strIdxs != string.Empty)
							strIdxs += ";";
						strIdxs += nIndex.ToString();
					}
				}
				this.m_strSelectionsIndexes = strIdxs;
			}
			/// <summary>
			/// Set the both indexes and entry codes selection string
			/// </summary>
			/// <param name="indexes">The indexes selection</param>
			/// <param name="entryCodes">The entry codes selection</param>
			public void SetSelections(string indexes,string entryCodes)
			{
				m_strSelectionsIndexes = indexes;
				m_strSelectionsEntryCodes = entryCodes;
			}
			/// <summary>
			/// Returns the script
			/// </summary>
			/// <returns>Returns the script</returns>
			public string ToScript()
			{
				return ToScript(string.Empty);
			}
			/// <summary>
			/// Returns the script for a particular version
			/// </summary>
			/// <returns>Returns the script</returns>
			public string ToScript(string Version)
			{
				if(	m_nQuestionId == -1)
					return string.Empty;
				IQuestion Question = QuestionFactory.GetQuestion();
				Question.Id = this.m_nQuestionId;
				if(Question.Refresh()==false)
					return string.Empty;
				string [] strType = new string [] {"Has",	"HasNone", "HasAll","HasAndNoOther", "HasAllAndNoOther"};
				string [] strDefs = new string [] {
													"##Q## = -999999.99",	//Numeric DKs (check for this first)
													"##Q## = -888888.88",	//Numeric RFs (check for this second)
													"##Q## = ##A##",	//While Closed types (if question type is open one of these can be issued

													"##Q## <> ##A##",
													"##Q## < ##A##",
													"##Q## <= ##A##",
													"##Q## > ##A##",
													"##Q## >= ##A##",
													"##Q## >= ##A## AND ##Q## <= ##B##",
													"##Q## < ##A## OR ##Q## > ##B##"}; //Open types
																		  //(limit cases are detected and will assume different syntax)
				string strWhat = String.Empty;
				if(Version == "1.0")
					strWhat = "??" + Question.Shortcut + "??";
				else
					strWhat = "??" + Question.Shortcut + "(" + Question.Key + ")??";
				
				// Indexes are rebuilt from the entry codes, when there are any, so the script
				// follows the current response order.
				if(m_strSelectionsEntryCodes != string.Empty)
					ReloadIndexes();

				string strOut =  "";
				if(Question.IsClosed())                              //Closed questions
				{
					// ConditionType indexes strType for closed questions and strDefs for open
					// ones. A value outside those ranges, or -1, throws.
					strOut = strWhat + " " + strType[m_nConditionType] + 
						" {" + m_strSelectionsIndexes + "}";
				} 
				else                                              //Open questions
				{
					//NumResponse
					strOut = strDefs[m_nConditionType].Replace("##Q##",strWhat);
					// We split the selections
					string[] strings = m_strSelectionsEntryCodes.Split(';');
					strOut = strOut.Replace("##A##", strings.Length>0?strings[0]:string.Empty);
					strOut = strOut.Replace("##B##", strings.Length>1?strings[1]:string.Empty);
					
				}
				strOut = "(" + strOut + ")";
				return strOut;
			}
			/// <summary>
			/// Gets the definition in human name
			/// </summary>
			/// <returns>Returns the humanized version</returns>
			public override string ToString ()
			{
				if(	m_nQuestionId == -1)
					return string.Empty;
				string [] strType = new string [] {"lblKwAtLeastOne","lblKwNone", "lblKwAll",
													  "lblKwAtLeastOneAndNoOther","lblKwAllAndNoOther"};
				string [] strDefs = new string [] {
													"lblKwXIsDK",	//Numeric DKs (check for this first)
													"lblKwIsNA",	//Numeric RFs (check for this second)
													"lblKwX=A",	//While Closed types (if question type is open one of these can be issued

													"lblKwX<>A",
													"lblKwX<A",
													"lblKwX<=A",
													"lblKwX>A",
													"lblKwX>=A",
													"lblKwA<=X<=B",
													"lblKwX<AorX>B"}; //Open types
																		  //(limit cases are detected and will assume different syntax)
				IQuestion Question = QuestionFactory.GetQuestion();
				Question.Id = this.m_nQuestionId;
				if(Question.Refresh()==false)
					return string.Empty;
				Translation Tr = AppContext.GetTranslation();
				string strWhat = Question.ShortCaption;
				// This uses the same type-to-label mapping and range rule as ToScript.
				string strDef = Tr[Question.IsClosed()?strType[m_nConditionType]:strDefs[m_nConditionType]];
				string [] strings = m_strSelectionsEntryCodes.Split(';');
				string strOut = Tr["lblKwIf"] + " ";
				if(Question.IsClosed())
				{
					string strvalues = string.Empty;
					for(int i=0;i<strings.Length;++i)
					{
						if(strings[i]==string.Empty)
							continue;
						IResponse resp = Question.Responses.GetFromUniqueIdentifier( strings[i]);
						if(resp != null)
						{
							if(strvalues != string.Empty)
								strvalues+=", ";
							strvalues = strvalues + "'" + resp.Caption + "'";
						}
					}
					strvalues = "{"+strvalues + "}";
					strOut+=String.Format("'{0}'{1}{2}",strWhat,strDef,strvalues);

				}else
				{
					string strOutOpen = strDef.Replace("[x]","'"+strWhat+"'");
					strOutOpen = strOutOpen.Replace("[a]", strings.Length>0?strings[0]:string.Empty);
					strOutOpen = strOutOpen.Replace("[b]", strings.Length>1?strings[1]:string.Empty);
					strOut += strOutOpen;
				}
				return strOut;
			}
			/// <summary>
			/// Changes the Id of survey on which this object depends
			/// </summary>
			/// <param name="SurveyId">The id of survey</param>
			public void SetSurveyId(int SurveyId)
			{
				m_nSurveyId = SurveyId;
			}
			#endregion
			#region Interface IXMLTransformable
			/// <summary>
			/// Gets the XML definition
			/// </summary>
			/// <returns>The string of XML definition</returns>
			public string ToXml()
			{
				if(	m_nQuestionId == -1)
					return string.Empty;
				IQuestion Question = QuestionFactory.GetQuestion();
				Question.Id = this.m_nQuestionId;
				if(Question.Refresh()==false)
					return string.Empty;
				StringBuilder strXML = new StringBuilder();
				strXML.Append("<" + XML_CONDITION);
				// The ID is written 1-based, matching what the definition's loader reads.
				strXML.Append(Converter.GetXmlAttribute(XML_ID,m_nIndex));
				strXML.Append(Converter.GetXmlAttribute(XML_QUESTION_KEY,Question.Key));
				strXML.Append(Converter.GetXmlAttribute(XML_QUESTION,Question.Shortcut));
				strXML.Append(Converter.GetXmlAttribute(XML_TYPE,m_nConditionType));
				// Entry codes are written instead of indexes, so the XML stays valid if the
				// response order changes.
				strXML.Append(Converter.GetXmlAttribute(XML_VALUES,GetEntryCodesSelection()));
				strXML.Append("/>");
				return strXML.ToString();
			}
			#endregion
		}
		#endregion
	}
	#endregion
}
