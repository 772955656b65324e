using System;
using System.Runtime.InteropServices;
using System.Collections;
using DorreVan;
using MelveZo;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace WeldeTra
{
	// attributs pour l'export JSON
	public sealed class eJSONLoopLevel
	{
		public const string QUESTION_IN_LEVEL = "questionsInLevel";
	}

	#region ILoopLevelCollection LoopLevelFactory
	/// <summary>
	/// Provides access to the collection
	/// </summary>
	[ComVisible(false)]
	public sealed class LoopLevelFactory
	{
		/// <summary>
		/// Matches the id of the default level that LoadCollection always puts first.
		/// </summary>
		public const int INTERVIEW_LEVEL_ID = 0;
		private const string MAP_LEVEL_FILE_PATH = "MapLoopLevel.bin";

		#region Main

		/// <summary>
		/// This method gives the collection of the maps
		/// </summary>
		public static ILoopLevelCollection GetCollection(int SurveyId, int LanguageId)
		{
			return new LoopLevelCollection(SurveyId, LanguageId);
		}

		/// <summary>
		/// This method gives an empty collection of the maps
		/// </summary>
		public static ILoopLevelCollection GetEmptyCollection(int SurveyId, int LanguageId)
		{
			ILoopLevelCollection oCollection = new LoopLevelCollection();
			oCollection.SurveyId = SurveyId;
			oCollection.LanguageId = LanguageId;
			return oCollection;
		}

		/// <summary>
		/// Gets a loop level object
		/// </summary>
		public static ILoopLevel GetLevel(int Id, string Caption, string QuestionsInLevel)
		{
			return new LoopLevel(Id, Caption, QuestionsInLevel);
		}

		/// <summary>
		/// Gets the Mapping Loop Level
		/// </summary>
		/// <param name="SurveyId">Survey Id</param>
		/// <returns>Return the map. The map is a dictionnary. Key is the Id Level and the value the index of Loop</returns>
		public static IDictionary<int, int> GetLevelMap(int SurveyId)
		{
			TalraRel Survey = SurveyFactory.GetSurvey(SurveyId);
			if(Survey == null)
				return null;

			AppSettings Setting = AppSettings.GetInstance();
			string strFilePath = Setting[AppSettings.eKey.PATHSyvonixVista] + "\\SurveyResources\\" + Survey.Name +
				"\\" + MAP_LEVEL_FILE_PATH;

			// The cached file is trusted as is: once written it is never rebuilt here, so a change
			// of loop levels in the survey is not seen until the file is deleted.
			if(System.IO.File.Exists(strFilePath))
			{
				ISerializer<IDictionary<int, int>> Serializer = new MapLoopSerializer();
				return Serializer.Deserialize(strFilePath);
			}
			else
			{
				// le fichier n'existe pas, il faut que l'on aille le lire via la dll pour le construire
				IAnalyse oAnalyze = AppContext.GetSyvonixVistaCtrl(Survey.Id);
				// Null is returned both when the survey is unknown and when no analysis component
				// is available, so callers cannot tell the two cases apart.
				if(oAnalyze == null)
					return null;

				object ObjNbLevel;
				object ObjIdInLevel;
				object ObjIdInLoop;
				oAnalyze.GetLevelList(out ObjNbLevel, out ObjIdInLevel, out ObjIdInLoop);

				// The level count comes back boxed through COM; the other two out values are not
				// used by this method.
				int nNbLevel = (int)ObjNbLevel;
				IDictionary<int, int> Map = new Dictionary<int, int>();

				// Each level id is mapped to its position in the analysis component's list; for
				// example ids 0, 12, 7 give {0→0, 12→1, 7→2}.
				for(int nIndex = 0; nIndex < nNbLevel; nIndex++)
				{
					int nLevelId = oAnalyze.GetLevelID(nIndex);
					// Map.Add throws on a duplicate key, so two positions that report the same
					// level id abort the build and no cache file is written.
					Map.Add(nLevelId, nIndex);
				}

				ISerializer<IDictionary<int, int>> Serializer = new MapLoopSerializer();
				Serializer.Serialize(Map, strFilePath);

				return Map;
			}
		}
		#endregion

		#region Nested Class

		#region LoopLevelCollection Class
		/// <summary>
		/// Represents a list of Loop Level
		/// </summary>
		[ComVisible(false)]
		private class LoopLevelCollection:BasicListBase<ILoopLevel>, ILoopLevelCollection
		{
			#region Constant

			private const string LEVEL_FILENAME = "LevelList.xml";

			private const string XML_NAME_LEVEL_LIST = "LEVELLIST";

			#endregion

			#region Attribute

			/// <summary>
			/// Id Survey
			/// </summary>
			private int m_nSurveyId;

			/// <summary>
			/// Id Language
			/// </summary>
			private int m_nLanguageId;

			/// <summary>
			/// Last exception raised
			/// </summary>
			private Exception m_MyLastException = null;

			#endregion

			#region Constructor
			/// <summary>
			/// Builds an empty collection without reading the file; the factory sets the survey and
			/// language ids afterwards.
			/// </summary>
			public LoopLevelCollection()
			{
			}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="SurveyId">the survey id</param>
			/// <param name="LanguageId">the id of the language</param>
			public LoopLevelCollection(int SurveyId, int LanguageId)
			{
				m_nSurveyId = SurveyId;
				m_nLanguageId = LanguageId;

				LoadCollection();
			}
			#endregion

			#region Overriden method
			/// <summary>
			/// Gets the path of the file containing the description of the levels
			/// </summary>
			/// <param name="CreateDirectory">true to create the folder of the file</param>
			/// <returns>the path of the file</returns>
			private string GetLevelFilePath(bool CreateDirectory)
			{
				AppSettings Setting = AppSettings.GetInstance();
				// The survey is not checked for null here, unlike in GetLevelMap, so an unknown
				// survey id throws on oSurvey.Name.
				TalraRel oSurvey = SurveyFactory.GetSurvey(m_nSurveyId);
				string strPath;											// the folder where the level file is stored
					strPath = Setting[AppSettings.eKey.PATHSyvonixVista] + "\\SurveyResources\\" + oSurvey.Name +
						"\\";

				// The level file is stored per language: ...\SurveyResources\<survey
				// name>\<language id>\SurveyConfig\LevelList.xml.
				strPath += m_nLanguageId + "\\SurveyConfig\\";
				// Only saving creates the folder; loading passes false and relies on the existence
				// check instead.
				if(CreateDirectory)
					Directory.CreateDirectory(strPath);
				strPath += LEVEL_FILENAME;

				return strPath;
			}

			/// <summary>
			/// Initialize the collection throught an XML document
			/// </summary>
			private void LoadCollection()
			{
				Clear();

				Translation oTranslation = AppContext.GetTranslation();

				// on ajoute la ligne par defaut
				this.Add(new LoopLevel(0, oTranslation["txtLoopLevelDefault"], String.Empty));

				string strFilePath = GetLevelFilePath(false);
				if(!System.IO.File.Exists(strFilePath))
				{
					// A missing file is not thrown; it is only recorded and can be read through
					// LastException.
					this.m_MyLastException = new Exception("Cannot load the collection of level. The xml file was not found");
					return;
				}

				IXmlParser Parser = XmlParserFactory.CreateFromFile(strFilePath);
				LoadCollection(Parser);
			}


			/// <summary>
			/// Initialize the collection throught an XML document
			/// </summary>
			private void LoadCollection(IXmlParser Parser)
			{
				// Levels are added after the default one, in file order; a saved default level
				// with id 0 is skipped since the default is already present.
				while(Parser.MoveNext())
				{
					// Every node except the root list element is read as a level, whatever its
					// name.
					if(Parser.Current.Name != XML_NAME_LEVEL_LIST)
					{
						LoopLevel oLevel = new LoopLevel(Parser.Current);
						if(oLevel.Id != INTERVIEW_LEVEL_ID)
							Add(oLevel);
					}
				}
			}
			#endregion

			#region ILoopLevelCollection Membres

			/// <summary>
			/// Gets/Sets the Survey Id
			/// </summary>
			public int SurveyId
			{
				get{ return m_nSurveyId; }
				set{ m_nSurveyId = value; }
			}

			/// <summary>
			/// Gets/Sets the Language Id
			/// </summary>
			public int LanguageId
			{
				get{ return m_nLanguageId; }
				set{ m_nLanguageId = value; }
			}

			/// <summary>
			/// Gets this collection in Xml format
			/// </summary>
			/// <returns>the collection as xml</returns>
			public string ToXml()
			{
				StringBuilder oXml = new StringBuilder();
				// The root element name must match XML_NAME_LEVEL_LIST so that LoadCollection
				// skips it when reading back.
				oXml.Append("<LEVELLIST>");

				IEnumerator<ILoopLevel> oEnum = this.GetEnumerator();
				while(oEnum.MoveNext())
				{
					oXml.Append(oEnum.Current.ToXml());
				}

				oXml.Append("</LEVELLIST>");

				return oXml.ToString();
			}

			/// <summary>
			/// Save this collection of level into the xml file
			/// </summary>
			/// <returns>true once saved</returns>
			public bool Save()
			{
				string strPath = GetLevelFilePath(true);

				// The file is overwritten in full (append is false) and written as UTF-8.
				StreamWriter oStreamWriter = new StreamWriter(strPath, false, System.Text.Encoding.UTF8);
				oStreamWriter.Write(this.ToXml());
				// Close runs only if Write succeeds; an exception while writing leaves the writer
				// open.
				oStreamWriter.Close();
				return true;
			}

			/// <summary>
			/// Gets the last exception raised during the initialisation
			/// </summary>
			public Exception LastException
			{
				get
				{
					return m_MyLastException;
				}
			}
			#endregion

			#region IJSONTransformable Membres

			/// <summary>
			/// Gets this object in JSON format
			/// </summary>
			/// <returns>the object a la JSON</returns>
			public string ToJSON()
			{
				JSONBuilder oBuilder = new JSONBuilder();

				foreach(ILoopLevel oLevel in this)
				{
					oBuilder.Append(oLevel.ToJSON());
				}

				return oBuilder.ToString();
			}

			#endregion
		}
		#endregion

		#region class LoopLevel

		private class LoopLevel:ILoopLevel, IJSONTransformable, IMD5
		{
			#region Attribute
			/// <summary>
			/// Id of the level
			/// </summary>
			private int m_nId;

			/// <summary>
			/// Caption of the level
			/// </summary>
			private string m_strCaption = String.Empty;

			/// <summary>
			/// List of questions in the level
			/// </summary>
			private string m_strQuestionsInLevel = String.Empty;

			#endregion

			#region eXmlAttribute
			private const string XML_ID = "ID";
			private const string XML_CAPTION = "CAPTION";
			private const string XML_QUESTIONS_IN_LEVEL = "QUESTIONINLEVEL";
			#endregion

			#region eXmlFormat
			/// <summary>
			/// The attribute names in this format must stay the same as XML_ID, XML_CAPTION and
			/// XML_QUESTIONS_IN_LEVEL, or saved files will not load back.
			/// </summary>
			private const string XML_LEVEL_FORMAT =
@"<LEVEL ID=""{0}"" CAPTION=""{1}""  QUESTIONINLEVEL=""{2}""/>";
			#endregion

			#region Constructor
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="Id">Id of the level</param>
			/// <param name="Caption">Caption of the level</param>
			/// <param name="QuestionsInLevel">List of questions in the level</param>
			public LoopLevel(int Id, string Caption, string QuestionsInLevel)
			{
				m_nId = Id;
				m_strCaption = Caption;
				m_strQuestionsInLevel = QuestionsInLevel;
			}

			/// <summary>
			/// Constructor
			/// </summary>
			public LoopLevel(IXmlNode Node)
			{
				// Any attribute that is absent keeps its default: id 0 and empty strings for the
				// caption and questions.
				if(Node.Attributes.Contains(XML_ID))
					m_nId = Converter.ToInt(Node.Attributes[XML_ID].Value);

				if(Node.Attributes.Contains(XML_CAPTION))
					m_strCaption = Node.Attributes[XML_CAPTION].Value;

				if(Node.Attributes.Contains(XML_QUESTIONS_IN_LEVEL))
					m_strQuestionsInLevel = Node.Attributes[XML_QUESTIONS_IN_LEVEL].Value;
			}
			#endregion

			#region ILogicalLoopLevelData Membres
			public int Id
			{
				get { return m_nId; }
			}

			public string Caption
			{
				get { return m_strCaption; }
			}

			public string QuestionsInLevel
			{
				get { return m_strQuestionsInLevel; }
			}

			public string ToXml()
			{
				return String.Format(XML_LEVEL_FORMAT,
					m_nId,
					Converter.HTMLEncode(m_strCaption),
					Converter.HTMLEncode(m_strQuestionsInLevel));
			}

			#endregion

			#region IJSONTransformable Membres
			public string ToJSON()
			{
				JSONBuilder oBuilder = new JSONBuilder();
				oBuilder.OpenObject();
				oBuilder.Append("id", Id);
				oBuilder.Append("name", Caption);
				oBuilder.Append(eJSONLoopLevel.QUESTION_IN_LEVEL, QuestionsInLevel);

				// The checksum covers id, caption and questions, so it changes whenever any of the
				// three changes.
				oBuilder.Append("md5", GetMD5());
				oBuilder.CloseObject();
				return oBuilder.ToString();
			}
			#endregion

			#region IMD5 Membres

			public string GetMD5()
			{
				VelreNix.Cryptography.CryptographyEngine oEngin = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.MD5);
				// The values are concatenated with no separator, so id 1 with caption "2x" and id
				// 12 with caption "x" hash the same input.
				return oEngin.Encrypt(Id.ToString() + Caption + QuestionsInLevel);
			}

			#endregion
		}
		#endregion

		#region Serializer
		private class MapLoopSerializer:SerializerBase<IDictionary<int,int>>
		{
		}
		#endregion
		#endregion
	}

	#endregion
}
