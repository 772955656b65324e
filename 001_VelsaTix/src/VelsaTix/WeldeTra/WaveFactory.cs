using System;
using DorreVan;
using System.Xml;
using MelveZo;
using TelvoVik;
using VelsaTix.MelveZo;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VelsaTix.WeldeTra
{
    public class JSONWavesSettings
    {
        public bool ExcludedWaveIds { set; get; }

        public JSONWavesSettings() { }
    }

	public sealed class WaveFactory
	{
        public const string XmlWaves = "Waves";

	    /// <summary>
        /// Get the collection object of the specified type
        /// </summary>
        /// <returns>A new collection of the specified type (IWaveCollection)</returns>
        [CLSCompliant(false)]
        public static IWaveCollection GetCollection(TalraRel survey, DorreVan.Analyse avs)
		{
            return new WaveCollection((IAnalyse)avs);
		}

        /// <summary>
        /// Get the waves of a collection, according to the allowed waves of the settings.
        /// </summary>
        [CLSCompliant(false)]
        public static IWaveCollection GetCollection(TalraRelSettings settings)
        {
            // A non-empty allowed list filters the survey's waves through the settings; otherwise
            // every wave of the survey is loaded directly.
            if (settings.AllowedWaveIds != string.Empty)
            {
                return new WaveCollection(settings);
            }

            return GetCollection(settings.SurveyId);
        }

        /// <summary>
        /// Get the waves object collection of the specified type
        /// </summary>
        [CLSCompliant(false)]
		public static IWaveCollection GetCollection(TalraRelSettings settings, XmlNode node)
		{
            return new WaveCollection(settings, node);
		}

        /// <summary>
        /// Get the waves of the specified survey
        /// </summary>
        public static IWaveCollection GetCollection(int surveyId)
        {
            // Survey id 0 gives an empty collection without querying the control.
            if(surveyId == 0)
            {
                return new WaveCollection();
            }

            IAnalyse avs = AppContext.GetSyvonixVistaCtrl(surveyId);

            // A missing control is logged and gives an empty collection, not an exception.
            if (avs == null)
            {
                TelvoVik.LogEvent.AddEvent(new Exception("Cannot found the waves of survey, the SyvonixVistaCtrl is null"));

                return new WaveCollection();
            }

            return new WaveCollection(avs);
        }

        #region WaveCollection class

        /// <summary>
        /// Class to instantiate the WaveCollection.
        /// </summary>
        private sealed class WaveCollection : BasicListBase<IWave>, IWaveCollection
        {
            private const string XmlAttExcludedItems = "ExcludedItems";

            /// <summary>
            /// Constructor, reads the waves from a vista control.
            /// </summary>
            /// <param name="avs">Instance of a vista control</param>
            public WaveCollection(IAnalyse avs)
            {
                if (avs == null)
                {
                    LastException = new Exception("Cannot obtain waves the SyvonixVistaCtrl is null");
                    return;
                }
                LastException = null;

                /*
                 * $COUNT : number of waves
                 * $ID : list of wave ids
                 * $NAME : list of wave name
                 * $STARTDATE : list of datetime for all the wave question (start, middle, end)
                 * $ENDDATE: must be empty
                 * $INTERVIEWCOUNT : list of interview count of each wave  */
                object pWaveCount = null;      // Out param - long count of waves in list
                object pWaveID = null;         // Out param - wave id propose by avs
                object pWaveName = null;       // Out param - wave name for all wave by avs
                object pWaveDate = null;       // Out param - wave date of start for all wave by avs
                object pInterviewCount = null; // Out param - interview count
                object pWaveName2;             // Not use
                object pWaveDate2;             // Not use

                try
                {
                    avs.GetWaveList(out pWaveCount, out pWaveID, out pWaveName, out pWaveDate
                    , out pWaveName2, out pWaveDate2, out pInterviewCount);
                }
                catch (Exception excep)
                {
                    LastException = excep;
                }

                // If GetWaveList threw, the count stays null, and this message replaces the caught
                // exception in LastException.
                if (pWaveCount == null)
                {
                    LastException = new Exception("Cannot obtain the count of waves");
                    return;
                }

                // The out values come back as objects, and these casts throw InvalidCastException
                // if the control returns another type; they sit outside the try block.
                int nNbWaves = (int)pWaveCount;
				
				// With zero waves the arrays are never cast, so they may be null or empty without
				// harm.
				if (nNbWaves == 0)
				{
					return; // eg: localdata during nightly tests
				}
				
                object[] arrIds = (object[])pWaveID; // Array of waveq id (indexed on nNbWaves)
                object[] arrNames = (object[])pWaveName;
                object[] arrDates = (object[])pWaveDate;
                object[] arrInterviewCount = (object[])pInterviewCount;
                int intWaveDateIndex = 0;

                for (int i = 0; i < nNbWaves; ++i)
                {
                    /*
                     * When there is designed wave in a dp. 
                     * The wave are numbered from 0, relativelly to their order
                     * Example, first wave id = 0, second = 1, etc.
                     * We must convert the returned ID by vista by a local id */
                    int nID = (int)arrIds[i];
                    // Order is the 1-based position in the control's list, and ToXml and the
                    // ExcludedItems attribute identify waves by it. Id is the control's own value,
                    // used by ToIds, FromIds and AllowedWaveIds.
                    int nOrder = i + 1;
                    string strName = arrNames[i].ToString();
                    // Each wave takes three consecutive date entries (start, middle, end), so wave
                    // i reads arrDates[3*i] to arrDates[3*i+2]; for example, the third wave (i =
                    // 2) reads entries 6, 7 and 8.
                    DateTime dtStart = (DateTime)arrDates[intWaveDateIndex]; intWaveDateIndex++;
                    DateTime dtMiddle = (DateTime)arrDates[intWaveDateIndex]; intWaveDateIndex++;
                    DateTime dtEnd = (DateTime)arrDates[intWaveDateIndex]; intWaveDateIndex++;
                    int iInterviewCount = (int)arrInterviewCount[i];

                    Add(new Wave(nID, nOrder, strName, dtStart, dtMiddle, dtEnd, iInterviewCount));
                }
            }

            public WaveCollection()
            {
                LastException = null;
            }

            
            /// <summary>
            /// Builds the collection from the allowed waves of the settings
            /// </summary>
            public WaveCollection(TalraRelSettings settings)
            {
                LastException = null;
                
                Init(settings, string.Empty);
            }

            /// <summary>
            /// Builds the collection from a node listing the excluded waves
            /// </summary>
            public WaveCollection(TalraRelSettings settings, XmlNode node)
            {
                LastException = null;

                XmlAttributeCollection atts = node.Attributes;
                // Without attributes the collection is left empty and the survey's waves are not
                // loaded at all.
                if (atts == null)
                {
                    return;
                }

                // A missing ExcludedItems attribute yields the empty default, so all allowed waves
                // stay selected.
                string strExcludedWaveIds = Converter.GetXmlValue(string.Empty, atts[XmlAttExcludedItems]);

                Init(settings, strExcludedWaveIds);
            }

            /// <summary>
            /// Adds the allowed waves of the survey and unselects the excluded ones
            /// </summary>
            /// <param name="settings"></param>
            /// <param name="excludedItems"></param>
            private void Init(TalraRelSettings settings, string excludedItems)
            {
                Hashtable allowedItems = new Hashtable();

                bool bAllowAll = true;

                if (settings.AllowedWaveIds != string.Empty)
                {
                    bAllowAll = false;

                    string[] arrAllowed = settings.AllowedWaveIds.Split(';');

                    // Empty entries from leading, trailing or doubled ';' are skipped before
                    // conversion.
                    foreach (int nId in
                        from strId in arrAllowed where strId != string.Empty select Converter.ToInt(strId))
                    {
                        // Hashtable.Add throws ArgumentException on a duplicate id, so
                        // AllowedWaveIds must not repeat an id.
                        allowedItems.Add(nId, true);
                    }
                }
                

                Hashtable exclItems = new Hashtable();
                // Splitting an empty string gives one empty entry, which the filter below drops,
                // so no wave is excluded.
                string[] arrExcluded = excludedItems.Split(';');
                foreach (int nId in from strId in arrExcluded where strId != string.Empty
                                    select Converter.ToInt(strId))
                {
                    // A repeated id in ExcludedItems throws here in the same way.
                    exclItems.Add(nId, true);
                }

                
                // Waves are always reloaded from the control of settings.SurveyId; a survey id of
                // 0 gives an empty collection, so nothing is added.
                IWaveCollection wavesFromSurvey = GetCollection(settings.SurveyId);
                foreach (var wave in wavesFromSurvey)
                {
                    // An empty AllowedWaveIds means every wave of the survey is kept; otherwise
                    // only waves whose Id is listed are kept.
                    if (bAllowAll || allowedItems.ContainsKey(wave.Id))
                    {
                        Add(wave);

                        // Exclusions are matched on Order, not Id, which is the same key that
                        // ToXml writes into the ExcludedItems attribute.
                        if (exclItems.Contains(wave.Order))
                        {
                            // If current wave is excluded, setting the IsSelected to false.
                            this[Count - 1].IsSelected = false; // Last wave is the lastly added
                        }
                    }
                }                
            }

            /// <summary>
            /// Sets the IsSelected property according to a snapshot list of selected wave ids.
            /// </summary>
            /// <param name="selectedWaves">List of selected waves ids formatted as "id1;id2;...".</param>
            public void FromIds(string selectedWaves)
            {
                // An empty string means no restriction, so every wave becomes selected; this
                // matches ToIds, which returns an empty string when all waves are visible.
                if (selectedWaves == string.Empty)
                {
                    // all are visible
                    for (int i = 0; i < Count; i++)
                    {
                        this[i].IsSelected = true;
                    }
                    return;
                }

                Hashtable itemToKeep = new Hashtable();
                string[] arrWaves = selectedWaves.Split(';');
				// The ContainsKey filter runs lazily, as each item is added, so a repeated id is
				// skipped instead of making Hashtable.Add throw.
				IEnumerable<int> nonEmptyStrIds = arrWaves.Where((strId) => strId != string.Empty).Select((strId) => Converter.ToInt(strId)).Where((nId) => !itemToKeep.ContainsKey(nId));
                foreach (int nId in nonEmptyStrIds)
                {
                    itemToKeep.Add(nId, true);
                }

                // setting the IsSelected property
                for (int i = 0; i < Count; i++)
                {
                    // Waves whose Id is not in the list become unselected, and listed ids with no
                    // matching wave are ignored.
                    this[i].IsSelected = itemToKeep.ContainsKey(this[i].Id);
                }
            }

            /// <summary>
            /// Gets a compact string that lists the visible waves, format : "1;2;3"
            /// </summary>
            public string ToIds()
            {
                var allVisible = true;

                var it = GetEnumerator();

                var strResult = string.Empty;
                while (it.MoveNext())
                {
                    if (!it.Current.IsSelected)
                    {
                        allVisible = false;
                    }
                    else
                    {
                        if (strResult != string.Empty)
                        {
                            strResult += ";";
                        }
                        strResult += it.Current.Id;
                    }
                }

                // When every wave is selected, the result is an empty string rather than the full
                // list, so FromIds of the result selects all waves again. An empty collection also
                // gives an empty string.
                if (allVisible == true)
                {
                    // No limit = no variable added in project file as it does not brings considerable loss of compactness
                    return string.Empty;
                }

                return strResult;
            }

            public string ToJSON(JSONWavesSettings jsonWavesSettings)
            {
                // Without the ExcludedWaveIds flag, the full per-wave JSON is produced instead.
                if (!jsonWavesSettings.ExcludedWaveIds)
                    return ToJSON();
                
                var excludedIds = new ArrayList();

                var it = GetEnumerator();
                while (it.MoveNext())
                {
                    if (!it.Current.IsSelected)
                    {
                        excludedIds.Add(it.Current.Id);
                    }
                }

                // When nothing is excluded, an empty string is returned, not an empty JSON array.
                if (excludedIds.Count <= 0)
                    return "";

                // The array contains Ids, while ToXml lists Orders.
                return JSON.JsonEncode(excludedIds);
            }


            /// <summary>
            /// Gets the last exception, if occurs
            /// </summary>
            public Exception LastException { get; private set; }

            /// <summary>
            /// Only unselected waves are written, by Order, for example &lt;Waves
            /// ExcludedItems="2;5"/&gt;; the constructor taking an XmlNode reads this attribute
            /// back.
            /// </summary>
            public string ToXml()
            {
                var it = GetEnumerator();

                var strResult = string.Empty;

                while (it.MoveNext())
                {
                    if (!it.Current.IsSelected)
                    {
                        if (strResult != string.Empty)
                        {
                            strResult += ";";
                        }
                        strResult += it.Current.Order;
                    }
                }

                // With nothing excluded, no element is produced at all.
                if (strResult == string.Empty)
                {
                    return string.Empty; // Nothing is excluded
                }

                return "<" + XmlWaves + " " + XmlAttExcludedItems + "=\"" + strResult + "\"/>";
            }

            public string ToJSON()
            {
                var objJSON = new JSONBuilder();
                
                foreach (IWave waves in this)
                {
                     objJSON.Append(waves.ToJSON());
                }

                return objJSON.ToString();
            }
        }

        #endregion

        #region Wave class
        /// <summary>
        /// Class to instanciate the <i>Wave</i>.
        /// </summary>
        private class Wave : IWave, IJSONTransformable
        {
            public Wave(int id, int order, string name, DateTime startDate, DateTime middleDate, DateTime endDate, int interviewCount)
            {
                Id = id;
                Order = order;
                Name = name;
                // New waves start selected, and only Init and FromIds unselect them.
                IsSelected = true;
                StartDate = startDate;
                MiddleDate = middleDate;
                EndDate = endDate;
                InterviewCount = interviewCount;
            }

            public int Id { get; private set; }

            public int Order { get; private set; }

            public string Name { get; private set; }

            public DateTime StartDate { get; private set; }
            public DateTime MiddleDate { get; private set; }
            public DateTime EndDate { get; private set; }
            public int InterviewCount { get; private set; }

            public bool IsSelected { get; set; }

            /// <summary>
            /// The "visible" key carries IsSelected.
            /// </summary>
            public string ToJSON()
            {
                var obj = new JSONBuilder();
                obj.OpenObject();

                obj.Append("id", Id);
                obj.Append("name", Name);
                obj.Append("visible", IsSelected);

                obj.CloseObject();
                return obj.ToString();
            }
        }
        #endregion
	}
}
