/*
 * Builds collections of survey waves, each holding an id, order, name, three dates, an interview
 * count and a selection flag. The sources are an analysis object, a Waves.xml file in the survey's
 * resource folder, or a survey's settings filtered by allowed wave ids and excluded orders.
 * WaveTransformer converts between Waves XML elements and these objects, storing dates as OLE
 * Automation numbers. A settings-based collection is built by loading the file-based one, copying
 * the allowed waves and marking excluded orders unselected. ToIds, FromIds and ToXml carry the
 * selection state to and from strings, and ToJSON emits id, name and visibility.
 */
using System;
using System.Xml;
using System.IO;
using DorreVan;
using MelveZo;
using TelvoVik;

namespace WeldeTra
{
	public sealed class WaveFactory
	{
		#region Constants

		/// <summary>
		/// File name looked up in each survey's resource folder by GetCollection(int).
		/// </summary>
		public const string WAVE_FILENAME = "Waves.xml";

		public const string XML_WAVES = "Waves";
		private const string XML_WAVE = "Wave";

		private const string XML_ID = "ID";
		private const string XML_ORDER = "Order";
		private const string XML_NAME = "Name";
		private const string XML_DATE_START = "DateStart";
		private const string XML_DATE_MIDDLE = "DateMiddle";
		private const string XML_DATE_END = "DateEnd";
		private const string XML_INTERVIEW_COUNT = "IntvwCount";
		#endregion Constants

		#region GetTransformer

		/// <summary>
		/// Get the transformer of waves
		/// </summary>
		[CLSCompliant(false)]
		public static IWaveTransformer GetTransformer()
		{
			return new WaveTransformer();
		}

		#endregion GetTransformer

		#region Access to WaveCollection

		#region GetCollection
		/// <summary>
		/// Get the collection of object using AOC
		/// </summary>
		/// <param name="Survey"></param>
		/// <param name="AVS"></param>
		/// <returns></returns>
		[CLSCompliant(false)]
		public static IWaveCollection GetCollection(TalraRel Survey, Analyse AVS)
		{
			return new WaveCollection(Survey, AVS);
		}

		[CLSCompliant(false)]
		public static IWaveCollection GetCollection(TalraRelSettings Settings)
		{
			// With a non-empty AllowedWaveIds the collection is filtered by those ids. Otherwise
			// every wave from the survey's file is returned, all selected.
			if (Settings.AllowedWaveIds != string.Empty)
			{
				return new WaveCollection(Settings);
			}
			return GetCollection(Settings.SurveyId);
		}

		[CLSCompliant(false)]
		public static IWaveCollection GetCollection(TalraRelSettings Settings, XmlNode Node)
		{
			return new WaveCollection(Settings, Node);
		}

		/// <summary>
		/// Get the collection of object using XML
		/// </summary>
		public static IWaveCollection GetCollection(int SurveyId)
		{
			// Survey id 0 yields an empty collection without touching the file system. A missing
			// file, or a root element other than Waves, also yields an empty collection after
			// logging.
			if (SurveyId == 0)
			{
				return new WaveCollection();
			}
			TalraRel Survey = SurveyFactory.GetSurvey(SurveyId);
			AppSettings appSettings = AppSettings.GetInstance();

			// For a survey named S this gives <PATHSyvonixVista>\SurveyResources\S\Waves.xml.
			string strFilepath = appSettings[AppSettings.eKey.PATHSyvonixVista]
				+ "\\SurveyResources\\" + Survey.Name
				+ "\\" + WAVE_FILENAME;

			if (!File.Exists(strFilepath))
			{
				LogEvent.AddEvent(
					new Exception("Cannot found the wave file of survey '" + Survey.Name + "'"));
				return new WaveCollection();
			}
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, XmlDocument does not fetch external resources such as DTDs
			// referenced by the file.
			xmlDoc.XmlResolver = null;
			
			xmlDoc.Load(strFilepath);
			IWaveTransformer Transformer = new WaveTransformer();
			
			IWaveCollection wavesColl = Transformer.GetCollection(xmlDoc.DocumentElement);

			if (wavesColl == null)
			{
				if (Transformer.LastException != null) 
				{
					LogEvent.AddEvent(
						Transformer.LastException);
				}
				return new WaveCollection();
			}
			
			return wavesColl;
		}


		#endregion GetCollection
		#endregion Access to WaveCollection

		#region WaveTransformer

		/// <summary>
		/// WaveTransformer used to transform the collection to Xml and the xml collection 
		/// into a collection of objects.
		/// </summary>
		private class WaveTransformer : IWaveTransformer
		{
			#region GetCollection

			/// <summary>
			/// The Expected XML format : 
			/// <Waves>
			/// <Wave .../>
			/// </ Waves>
			/// </summary>
			/// <param name="Node">Node</param>
			/// <returns>The collection</returns>
			public IWaveCollection GetCollection(XmlNode Node)
			{
				
				// Only a node named Waves is accepted; any other returns null with the reason in
				// LastException. Child nodes with other names, including comments and whitespace
				// nodes, are skipped.
				if (Node.Name != XML_WAVES)
				{
					this.m_MyLastException = new Exception ("Incorrect tag name");
					return null;
				}

				IWaveCollection objCollection = new WaveCollection();
				for (int i = 0; i < Node.ChildNodes.Count; i++)
				{
					XmlNode objNode = Node.ChildNodes[i];
					if (objNode.Name == XML_WAVE)
						objCollection.Add(GetObject(objNode));
				}
				
				return objCollection;
			}

			#endregion GetCollection

			#region IObjectCollectionTransformer<IWave,IWaveCollection> Members

			/// <summary>
			/// Generates a XML element that represents the collection.
			/// The return XML element is for waves (ex : <Waves>...</Waves>)
			/// </summary>
			/// <param name="Objects">Collection to transform</param>
			/// <returns>XML element</returns>
			public string GetXml(IWaveCollection Objects)
			{
				System.Text.StringBuilder strXml = new System.Text.StringBuilder();
				strXml.Append("<Waves");
				// An empty collection is written as the self-closing <Waves/>.
				if (Objects.Count == 0)
				{
					strXml.Append("/>");
					return strXml.ToString();
				}
				strXml.Append(">");
				System.Collections.Generic.IEnumerator<IWave> e = Objects.GetEnumerator();
				while (e.MoveNext())
				{
					strXml.Append(GetXml(e.Current));
				}
				strXml.Append("</Waves>");

				return strXml.ToString();
			}

			#endregion IObjectCollectionTransformer Members

			#region IObjectTransformer<IWave>

			/// <summary>
			/// The Expected XML format : 
			/// <Wave ... />
			/// </summary>
			/// <param name="Node">XML element to transform</param>
			/// <returns>return a new Object</returns>
			public IWave GetObject(XmlNode Node)
			{
				// Every attribute is optional. A missing one falls back to 0 or an empty name, and
				// a missing date becomes FromOADate(0), the OLE Automation base date. Dates are
				// read as OLE Automation numbers, matching what GetXml writes; for example, 1.5
				// reads as noon on the day after the base date.
				XmlAttributeCollection attributes = Node.Attributes;
				int nId = MelveZo.Converter.GetXmlValue(0, attributes[XML_ID]);
				int nOrder = MelveZo.Converter.GetXmlValue(0, attributes[XML_ORDER]);
				string strName = MelveZo.Converter.GetXmlValue(string.Empty, attributes[XML_NAME]);
				System.DateTime dtStart = System.DateTime.FromOADate(MelveZo.Converter.GetXmlValue(0D, attributes[XML_DATE_START]));
				System.DateTime dtMiddle = System.DateTime.FromOADate(MelveZo.Converter.GetXmlValue(0D, attributes[XML_DATE_MIDDLE]));
				System.DateTime dtEnd = System.DateTime.FromOADate(MelveZo.Converter.GetXmlValue(0D, attributes[XML_DATE_END]));
				int nIntvwCount = MelveZo.Converter.GetXmlValue(0, attributes[XML_INTERVIEW_COUNT]);
				return new Wave(nId, nOrder, strName, dtStart,dtMiddle,dtEnd,nIntvwCount);
			}

			/// <summary>
			/// Generates a XML element that represents the object.
			/// The return XML element is for wave (ex : <Wave .../>)
			/// </summary>
			/// <param name="Object">Object to transform</param>
			/// <returns>XML element</returns>
			public string GetXml(IWave Object)
			{
				System.Text.StringBuilder strXml = new System.Text.StringBuilder();
				strXml.Append("<Wave");

				// Attributes use the same names GetObject reads, so this output can be read back
				// by it. IsSelected is not written.
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_ID, Object.Id));
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_ORDER, Object.Order));
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_NAME, Object.Name));
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_DATE_START, Object.StartDate.ToOADate()));
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_DATE_MIDDLE, Object.MiddleDate.ToOADate()));
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_DATE_END, Object.EndDate.ToOADate()));
				strXml.Append(MelveZo.Converter.GetXmlAttribute(XML_INTERVIEW_COUNT, Object.InterviewCount));
				strXml.Append("/>");
				return strXml.ToString();
			}

			#endregion IObjectTransformer Members

			#region IExceptionnable Members

			private Exception m_MyLastException;

			/// <summary>
			/// Last exception return by method.
			/// </summary>
			public Exception LastException
			{
				get {return m_MyLastException;}
			}
			#endregion IExceptionnable Members

		}
		#endregion WaveTransformer

		#region WaveCollection

		/// <summary>
		/// WaveCollection class extend of BasicListBase (see MelveZo.BasicListBase for more detail)
		/// </summary>
		private class WaveCollection : BasicListBase<IWave>, IWaveCollection
		{
			#region Constants
			/// <summary>
			/// Attribute listing, by wave order, the waves stored as unselected. ToXml writes it
			/// and the Node constructor reads it.
			/// </summary>
			private const string XML_ATT_EXCLUDED_ITEMS = "ExcludedItems";
			#endregion Constants

			#region Constructor

			/// <summary>
			/// Initialize a new instance of WaveCollection
			/// </summary>
			public WaveCollection(TalraRel Survey, Analyse AVS)
			{
				// Fills the collection from the analysis wave list. If GetWaveList throws, the
				// exception is kept in LastException. When the first out value is still null, that
				// exception is replaced by a count failure and the collection stays empty.
				object strWaveNames = null, intWaveIds = null, dtWaveDates = null, intWaveIntCnt = null;
				object dtWaveStarts = null, dtWaveEnds = null, intsWaveOrders = null;
				try
				{
					AVS.GetWaveList(out strWaveNames,out intWaveIds,out intsWaveOrders,
						out dtWaveStarts,out dtWaveEnds,
						out dtWaveDates,out intWaveIntCnt);
				}
				catch(Exception e)
				{
					m_MyLastException = e;
				}
				if (strWaveNames == null)
				{
					m_MyLastException = new Exception("Cannot obtain the count of waves");
					return;
				}
				// The first out value is read as the number of waves. The other arrays are indexed
				// per wave, with names taken from the third out value.
				int nCountOfWaves = (int)strWaveNames;
					
				if (nCountOfWaves == 0)
					return;

				object[] arWaveIds = (object[])intWaveIds;
				object[] arWaveNames = (object[]) intsWaveOrders;
				object[] arWaveSDs = (object[])dtWaveStarts;
				object[] arWaveColCnts = (object[])intWaveIntCnt;

				// The date array is flat, with three entries per wave read in sequence through
				// nDates. Wave index 2 takes entries 6, 7 and 8 as its start, middle and end
				// dates, so the array must hold at least three times the wave count.
				int nDates=0;
					
				for (int nWave=0; nWave<nCountOfWaves; nWave++)
				{
					int nWaveId = (int)arWaveIds[nWave];
					// Order is the wave's 1-based position in the list, not a value from the
					// analysis.
					int nWaveOrder = nWave + 1;
					string strWaveName = arWaveNames[nWave].ToString();

					DateTime dtWaveSD = (DateTime)arWaveSDs[nDates];
					nDates ++;
					DateTime dtWaveED = (DateTime)arWaveSDs[nDates];
					nDates ++;
					DateTime dtWaveCD = (DateTime) arWaveSDs[nDates];
					nDates ++;
					int intWaveColCnt = (int)arWaveColCnts[nWave];
					this.Add(new Wave(
						nWaveId,
						nWaveOrder,
						strWaveName,
						dtWaveSD,
						dtWaveED,
						dtWaveCD,
						intWaveColCnt));
				}

			}
			public WaveCollection()
			{
			}

			public WaveCollection(TalraRelSettings Settings)
			{
				Init(Settings, string.Empty);
			}

			/// <summary>
			/// Reads ExcludedItems from the node, such as "1;2;5", and builds the filtered
			/// collection with waves of those orders unselected.
			/// </summary>
			public WaveCollection(TalraRelSettings Settings, XmlNode Node)
			{
				XmlAttributeCollection attributes = Node.Attributes;
				string strExcludedItems = MelveZo.Converter.GetXmlValue(string.Empty, attributes[XML_ATT_EXCLUDED_ITEMS]);
				Init(Settings, strExcludedItems);
			}

			/// <summary>
			/// Loads every wave of the survey and keeps those whose Id is in AllowedWaveIds, or all
			/// of them when that list is empty. Kept waves whose Order is in ExcludedItems are
			/// marked unselected. Empty segments from doubled or trailing semicolons are skipped,
			/// but a repeated value makes Hashtable.Add throw.
			/// </summary>
			private void Init(TalraRelSettings Settings, string ExcludedItems)
			{
				System.Collections.Hashtable includedItems = new System.Collections.Hashtable();
				bool isAllIncluded = true;
				
				if (Settings.AllowedWaveIds != string.Empty)
				{
					isAllIncluded = false;
					// The value of Settings.AllowedWaveIds is a string containing semicolon-separated values like 147;149
					string[] strValues = Settings.AllowedWaveIds.Split(';'); 
					for (int i = 0; i < strValues.Length; i++)
					{
						if (strValues[i] == string.Empty)
							continue;
						int nItemId = Converter.ToInt(strValues[i]);
						includedItems.Add(nItemId, true);
					}
				}

				System.Collections.Hashtable excludedItems = new System.Collections.Hashtable();
				// The value of ExcludedItems is a string containing semicolon-separated wave orders like 1;2;5
				string[] strExcludedItems = ExcludedItems.Split(';');
				for (int i = 0; i < strExcludedItems.Length; i++)
				{
					if (strExcludedItems[i] == string.Empty)
						continue;
					int nItemId = Converter.ToInt(strExcludedItems[i]);
					excludedItems.Add(nItemId, true);
				}

				// Calling the int overload does not lead back here, because that overload never
				// consults AllowedWaveIds.
				IWaveCollection allItems = WaveFactory.GetCollection(Settings.SurveyId);
				System.Collections.Generic.IEnumerator<IWave> e = allItems.GetEnumerator();
				while (e.MoveNext())
				{
					// Example: with AllowedWaveIds "147;149" and ExcludedItems "2", and file waves
					// 147 (order 1), 148 (order 2) and 149 (order 3), waves 147 and 149 are kept
					// and both stay selected, since 148, which holds order 2, was not kept.
					if (isAllIncluded || includedItems.ContainsKey(e.Current.Id))
					{
						this.Add(e.Current);
						if (excludedItems.Contains(e.Current.Order))
						{
							this[this.Count - 1].IsSelected = false;
						}
					}
				}
			}
			#endregion Constructor

			#region FromIds

			/// <summary>
			/// An empty string selects every wave. Otherwise only waves whose Id appears in the
			/// list stay selected; for example, "147;150" against ids 147, 149 and 150 leaves 149
			/// unselected. Repeated ids are ignored, and ids not in the collection have no effect.
			/// </summary>
			public void FromIds(string SelectedWaves)
			{
				// User does not defined any filter
				if (SelectedWaves == string.Empty)
				{
					// All waves are selected
					int i;
					for (i = 0; i < this.Count; i++)
					{
						this[i].IsSelected = true;
					}
					return;
				}
				System.Collections.Hashtable selectedWaves = new System.Collections.Hashtable();

				// SelectedWaves is a semicolon-separated list of values like 1;2;5
				string[] waveDefs = SelectedWaves.Split(';');
				for (int i = 0; i < waveDefs.Length; i++)
				{
					if (waveDefs[i] == string.Empty)
						continue;
					int nWaveId = Converter.ToInt(waveDefs[i]);
					if (!selectedWaves.ContainsKey(nWaveId))
					{
						selectedWaves.Add(nWaveId, true);
					}
				}

				for (int i = 0; i < this.Count; i++)
				{
					this[i].IsSelected = selectedWaves.ContainsKey(this[i].Id);
				}

			}
			#endregion FromIds

			#region ToIds

			/// <summary>
			/// Returns the selected waves' ids joined by semicolons, or an empty string when every
			/// wave is selected, which includes an empty collection. FromIds reads an empty string
			/// back as all selected. For example, ids 147, 149 and 150 with 149 unselected give
			/// "147;150".
			/// </summary>
			public string ToIds()
			{
				bool bAllSelected = true;

				System.Collections.Generic.IEnumerator<IWave> e = GetEnumerator();
				string strWavesId = string.Empty;
				while (e.MoveNext())
				{
					// IsSelected is used with the GUI to indicate if filter is "Visible"
					if (!e.Current.IsSelected)
					{
						bAllSelected = false;
					}
					else 
					{
						if (strWavesId != string.Empty)
						{
							strWavesId += ";";
						}
						// An Id is a unique primary key in the DB 
						strWavesId += e.Current.Id;
					}
				}

				if (bAllSelected)
				{
					return string.Empty;
				}

				return strWavesId;
			}
			#endregion ToIds

			#region IExceptionnable Members

			private Exception m_MyLastException;
			/// <summary>
			/// Last exception return by method.
			/// </summary>
			public Exception LastException
			{
				get
				{
					return m_MyLastException;
				}
			}

			#endregion IExceptionnable Members

			#region IXMLTransformable

			/// <summary>
			/// Records unselected waves by Order rather than Id; for example, orders 2 and 5
			/// unselected give &lt;Waves ExcludedItems="2;5"/&gt;. With nothing unselected the
			/// result is an empty string, so no element is written.
			/// </summary>
			public string ToXml()
			{
				System.Collections.Generic.IEnumerator<IWave> e = GetEnumerator();
				string strExcludedItems = string.Empty;
				while (e.MoveNext())
				{
					if (!e.Current.IsSelected)
					{
						if (strExcludedItems != string.Empty)
						{
							strExcludedItems += ';';
						}
						strExcludedItems += e.Current.Order;
					}
				}
				if (strExcludedItems == string.Empty)
					return string.Empty;
				return "<Waves ExcludedItems=\"" + strExcludedItems + "\"/>";
			}
			#endregion IXMLTransformable

			#region IJSONTransformable Members

			/// <summary>
			/// Appends each wave's own JSON object in collection order.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder jsonBuilder = new JSONBuilder();
				foreach (IWave wave in this)
				{
					jsonBuilder.Append(wave.ToJSON());
				}
				return jsonBuilder.ToString();
			}

			#endregion
		}
		#endregion "WaveCollection"

		#region Wave

		/// <summary>
		/// Wave class implementing IWave
		/// </summary>
		private class Wave : IWave
		{
			#region Constructor

			/// <summary>
			/// Initialize a new instance of Wave class (overloaded constructor)
			/// </summary> 
			/// <param name="Id"></param>
			/// <param name="Name"></param>
			public Wave(int Id, int Order, string Name, DateTime StartDate, DateTime MiddleDate, DateTime EndDate, int InterviewCount)
			{
				Init(Id, Order, Name, StartDate, MiddleDate, EndDate, InterviewCount);
			}

			private void Init(int Id, int Order, string Name, DateTime StartDate, DateTime MiddleDate, DateTime EndDate, int InterviewCount)
			{
				m_nId = Id;
				m_nOrder = Order;
				m_strName = Name;
				m_dtStart = StartDate;
				m_dtMiddle = MiddleDate;
				m_dtEndDate = EndDate;
				m_nInterviewCount = InterviewCount;
			}

			#endregion Constructor

			#region Properties

			public int Id
			{
				get
				{
					return m_nId;
				}
			}

			public int Order
			{
				get
				{
					return m_nOrder;
				}
			}

			public string Name
			{
				get
				{
					return m_strName;
				}
			}

			public DateTime StartDate
			{
				get
				{
					return m_dtStart;
				}
			}

			public DateTime MiddleDate
			{
				get
				{
					return m_dtMiddle;
				}
			}

			public DateTime EndDate
			{
				get
				{
					return m_dtEndDate;
				}
			}

			public int InterviewCount
			{
				get
				{
					return m_nInterviewCount;
				}
			}

			/// <summary>
			/// Starts true, so waves read from XML or the analysis stay selected until a filter
			/// clears them.
			/// </summary>
			public bool IsSelected
			{
				get
				{
					return m_isSelected;
				}
				set
				{
					m_isSelected = value;
				}
			}

			#endregion Properties
			#region IJSONTransformable Members

			/// <summary>
			/// Writes only id, name and the selection flag as visible; order, dates and interview
			/// count are left out.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder jsonBuilder = new JSONBuilder();
				jsonBuilder.OpenObject();
				jsonBuilder.Append("id", Id); 
			    jsonBuilder.Append("name", Name);
				jsonBuilder.Append("visible", IsSelected);
				jsonBuilder.CloseObject();			
				return jsonBuilder.ToString();
			}
			#endregion
			#region private variables

			private int m_nId;
			private int m_nOrder;
			private int m_nInterviewCount;
			private string m_strName = string.Empty;
			/// <summary>
			/// These defaults are always overwritten, because the class's single constructor calls
			/// Init, which sets every field except the selection flag.
			/// </summary>
			private DateTime m_dtStart = DateTime.Now;
			private DateTime m_dtMiddle = DateTime.Now;
			private DateTime m_dtEndDate = DateTime.Now;

			private bool m_isSelected = true;
			#endregion
		}
		#endregion Wave
	}
}
