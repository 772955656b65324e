using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Xml;
using VelsaTix.Core;
using VelsaTix.Exceptions;
using VelsaTix.Survey.UserData;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey
{
  /// <summary>
  /// Options for WaveCollection.ToJSON; when ExcludedWaveIds is true only the ids of unselected
  /// waves are serialised.
  /// </summary>
  public class JSONWavesSettings
  {
    #region Properties

    public bool ExcludedWaveIds { get; set; }

    #endregion
  }
  #region WaveFactory

  /// <summary>
  /// Indicates a list of IWaves (waves)
  /// </summary>
  public static class WaveFactory
  {
    #region Consts
    /// <summary>
    /// Indicates a survey's list of excluded waves node
    /// <remarks>References : See ToXml , IWaveCol</remarks>
    /// </summary>
    public const string XmlWaves = "Waves";
    /// <summary>
    /// Indicates the entity's name
    /// <remarks>References : See GetEntity</remarks>
    /// </summary>
    public const string InternalEntityName = "wave";
    #endregion

    #region Methods

    /// <summary>
    /// Returns a new IWaveList controls
    /// </summary>
    /// <param name="context">The current context, contains SyvonixVistaCtrl</param>
    /// <returns>New IWaveList instance</returns>
    public static IWaveCollection GetCollection(IContext context)
    {
      return new WaveCollection(context);
    }
    /// <summary>
    /// Returns one new IWaveList corresponding to the SyvonixVistaCtrl in parameter
    /// </summary>
    /// <param name="syvonixVistaCtrl">My SyvonixVistaCtrl</param>
    /// <returns></returns>
    public static IWaveCollection GetCollectionFromSyvonixVistaCtrl(ISyvonixVistaCtrl syvonixVistaCtrl)
    {
      return new WaveCollection(syvonixVistaCtrl);
    }
    /// <summary>
    /// Returns a new IWaveList controls
    /// </summary>
    /// <param name="context"></param>
    /// <param name="node">Containing the list of 'internal' excluded waves</param>
    /// <returns></returns>
    public static IWaveCollection GetCollection(IContext context, XmlNode node)
    {
      return new WaveCollection(context, node);
    }
    #endregion

    #region WaveCollection
    private sealed class WaveCollection : BasicListBase<IWave>, IWaveCollection
    {
      #region Consts

      /// <summary>
      /// Indicates the exlcuded items in the xml
      /// </summary>
      private const string XmlAttExcludedItems = "ExcludedItems";
      private readonly IContext _context;
      #endregion
      /// <summary>
      /// Loads every wave reported by the control, without filtering by allowed ids.
      /// </summary>
      public WaveCollection(ISyvonixVistaCtrl syvonixVistaCtrl)
      {
        LastException = null;

        // Initialize the list
        InitFromSurvey(syvonixVistaCtrl);
      }
      public WaveCollection(IContext context)
      {
        _context = context;
        LastException = null;

        // Initialize the list
        Init();
      }
      // init from XML excluded waves
      public WaveCollection(IContext context, XmlNode node)
      {
        _context = context;
        LastException = null;

        // With no attributes the collection stays empty and no error is recorded.
        XmlAttributeCollection listAttributes = node.Attributes;
        if (listAttributes == null)
          return;
        string excludedWaves = Converter.GetXmlValue(string.Empty, listAttributes[XmlAttExcludedItems]);
        // Initialize the list
        InitWithExcludedItems(excludedWaves);
      }
      private void InitFromSurvey(ISyvonixVistaCtrl syvonixVistaCtrl)
      {
        
        // Top loading
        if (syvonixVistaCtrl == null)
        {
          LastException = new Exception("SyvonixVistaCtrl is null");
          return;
        }

        // Retrieve the waves list
        object nbWaves = null;
        object wavesId = null;
        object wavesName = null;
        object wavesDates = null;
        object wavesInterviewCountArray = null;

        try
        {
          object wavesOrder;
          object resIsValid;
          syvonixVistaCtrl.GetWaveList(out nbWaves, out wavesId, out wavesName, out wavesDates, out wavesOrder, out resIsValid, out wavesInterviewCountArray);
        }
        catch (Exception e)
        {
          LastException = e;
        }
        if (nbWaves == null)
        {
          LastException = new Exception("Cannot obtain the count of waves");
          return;
        }
        // A failed GetWaveList call leaves nbWaves null, so the exception caught above is replaced
        // by the count message.
        var wavesNumber = (int)nbWaves;
        if (wavesNumber == 0)
          return;

        var wavesIdArray = (object[])wavesId;
        var wavesNameArray = (object[])wavesName;
        var datesKeys = (object[])wavesDates;
        var wavesInterviewCountObjArray = (object[])wavesInterviewCountArray;
        // Dates come as one flat array of three entries per wave (start, middle, end), so the wave
        // at index n reads entries 3n to 3n+2.
        int datesCount = 0;
        // Loop for all waves
        for (int index = 0; index < wavesNumber; index++)
        {
          var waveId = (int)wavesIdArray[index];
          // Order is the one-based position in the control's list, independent of the wave id.
          var id = index + 1;
          var name = wavesNameArray[index].ToString();
          var startDate = (DateTime)datesKeys[datesCount];
          datesCount++;
          var middleDate = (DateTime) datesKeys[datesCount];
          datesCount++;
          var endDate = (DateTime)datesKeys[datesCount];
          datesCount++;
          var interviewCount = (int)wavesInterviewCountObjArray[index];

          Add(new Wave(waveId, id, name, startDate, middleDate, endDate, interviewCount));
        }

      }
      private void InitWithExcludedItems(string excludedItems)
      {

        // Top loading
        if (_context == null || _context.SurveySettings == null || _context.SyvonixVistaCtrl == null)
        {
          LastException = new IncompleteContextException("Context, SurveySettings or SyvonixVistaCtrl is null");
          return;
        }

        var allowedWaveIdsToCheckFor = new Hashtable();
        // Despite its name, true here means no allowed-id filter applies. It turns false only when
        // AllowedWaveIds is non-empty.
        var useOnlyAllowedWaveIds = true;
        if (_context.SurveySettings.AllowedWaveIds != string.Empty)
        {
          useOnlyAllowedWaveIds = false;
          var allowedWaveIds = _context.SurveySettings.AllowedWaveIds.Split(';');
          // Loop for the allowed waves
          foreach (var allowedWaveId in allowedWaveIds.Where(strId => strId != string.Empty).Select(strId
                                                        =>
                                                        Converter.ToInt(strId)))
          {
            // Hashtable.Add throws on a duplicate, so an id repeated in AllowedWaveIds raises an
            // ArgumentException.
            allowedWaveIdsToCheckFor.Add(allowedWaveId, true);
          }

        }

        Hashtable itemToKeep = new Hashtable();
        // The stored list holds wave orders, not ids (see ToXml), so it is matched against Order
        // below.
        string[] excludedItemsList = excludedItems.Split(';');
        // Loop for list of excluded items to keep
        foreach (var excludedItem in excludedItemsList.Where(strId => strId != string.Empty).Select(strId
                                                             => Converter.ToInt(strId)))
        {
          // A duplicate order in the stored list makes Add throw.
          itemToKeep.Add(excludedItem, true);
        }

        IWaveCollection availableWaves = new WaveCollection(_context.SyvonixVistaCtrl);

        foreach (IWave availableWave in availableWaves)
        {
          // If there are some allowed waves, don't show other waves not included within the list
          if (!useOnlyAllowedWaveIds && !allowedWaveIdsToCheckFor.ContainsKey(availableWave.Id))
            continue;
          Add(availableWave);
          // The wave just added is always the last item, so Count - 1 addresses it.
          if (itemToKeep.Contains(availableWave.Order))
            this[Count - 1].IsSelected = false;
        }
      }
      private void Init()
      {
        // Top loading
        if (_context == null || _context.SurveySettings == null || _context.SyvonixVistaCtrl == null)
        {
          LastException = new IncompleteContextException("Context, SurveySettings or SyvonixVistaCtrl is null");
          return;
        }

        var allowedWaveIdsToCheckFor = new Hashtable();
        var useOnlyAllowedWaveIds = true;
        if (_context.SurveySettings.AllowedWaveIds != string.Empty)
        {
          useOnlyAllowedWaveIds = false;
          var allowedWaveIds = _context.SurveySettings.AllowedWaveIds.Split(';');
          // Loop for the allowed waves
          foreach (var allowedWaveId in allowedWaveIds.Where(strId => strId != string.Empty).Select(strId
                                                        =>
                                                        Converter.ToInt(strId)))
          {
            allowedWaveIdsToCheckFor.Add(allowedWaveId, true);
          }

        }
        // With a portfolio link restricted to specified waves, a wave must also appear in
        // DefaultIds or AllowedIds to be listed.
        var allowOnlyAllowedWaveIds = _context != null && _context.Authentication == AuthenticationType.PortfolioLink &&
                                      _context.PortfolioLink.WavesEntity.Visibility ==
                                      ePortfolioLinkEntityVisibility.SpecifiedOrProfiles;
        IWaveCollection availableWaves = new WaveCollection(_context.SyvonixVistaCtrl);

        foreach (IWave availableWave in availableWaves)
        {
          // If there are some allowed waves, don't show other waves not included within the list
          if (!useOnlyAllowedWaveIds && !allowedWaveIdsToCheckFor.ContainsKey(availableWave.Id))
            continue;
          if (allowOnlyAllowedWaveIds && !(_context.PortfolioLink.WavesEntity.DefaultIds.Contains(availableWave.Id) ||  _context.PortfolioLink.WavesEntity.AllowedIds.Contains(availableWave.Id)))
            continue;
          Add(availableWave);
        }
      }

      /// <summary>
      /// An empty string selects every wave. Otherwise only the listed ids are selected, and
      /// duplicates are filtered out before Add so it never throws.
      /// </summary>
      public void FromIds(string selectedWaves)
      {
        if (selectedWaves == string.Empty)
        {
          for (int i = 0; i < Count; i++)
          {
            this[i].IsSelected = true;
          }
          return;
        }

        Hashtable itemToKeep = new Hashtable();
        string[] itemsKept = selectedWaves.Split(';');
        // Loop for given items to keep 
        foreach (var value in itemsKept.Where(strId => strId != string.Empty).Select(strId => Converter.ToInt(strId)).Where(nId => !itemToKeep.ContainsKey(nId)))
        {
          itemToKeep.Add(value, true);
        }
        for (int i = 0; i < Count; i++)
        {
          this[i].IsSelected = itemToKeep.ContainsKey(this[i].Id);
        }
      }

      /// <summary>
      /// Returns ";"-joined ids of selected waves, or empty when all are selected; an empty string
      /// therefore means "all" and round-trips through FromIds.
      /// </summary>
      public string ToIds()
      {
        bool noResult = true;
        IEnumerator<IWave> enumerator = GetEnumerator();
        string result = string.Empty;
        while (enumerator.MoveNext())
        {
          if (!enumerator.Current.IsSelected)
          {
            noResult = false;
            continue;
          }
          if (result != string.Empty)
            result += ";";
          result += enumerator.Current.Id;
        }
        // Return to empty if every items are selected
        return noResult ? string.Empty : result;
      }
      /// <summary>
      /// Like ToIds but emits one-based orders. The all-selected shortcut to an empty string is
      /// disabled when the portfolio link defines default wave ids, so the full list is then always
      /// written.
      /// </summary>
      public string ToIndexesForCtrl()
      {
        var result = string.Empty;
        var noResult = !(_context != null && _context.Authentication == AuthenticationType.PortfolioLink &&
                         _context.PortfolioLink != null && _context.PortfolioLink.WavesEntity != null) ||
                       _context.PortfolioLink.WavesEntity.DefaultIds.Count <= 0;
        foreach (IWave item in this)
        {
          if (!item.IsSelected)
          {
            noResult = false;
            continue;
          }
          if (result != string.Empty)
            result += ";";
          result += item.Order.ToString(CultureInfo.InvariantCulture);
        }
        // Return to empty if every items are selected
        result = noResult ? string.Empty : result;
        return result;
      }

      public bool Contains(int id)
      {
        foreach (var wave in this)
        {
          if (wave.Id != id)
            continue;
          return true;
        }
        return false;
      }
      
      public string ToJSON(JSONWavesSettings jsonWavesSettings)
      {
        if (!jsonWavesSettings.ExcludedWaveIds)
        {
          return ToJSON();
        }
        var excludedWaveIds = new ArrayList();
        IEnumerator<IWave> enumerator = GetEnumerator();
        // Parse all waves and construct the exclude indexes
        while (enumerator.MoveNext())
        {
          if (enumerator.Current.IsSelected)
          {
            continue;
          }
          excludedWaveIds.Add(enumerator.Current.Id);
        }

        // Yields "" rather than an empty JSON array when no wave is excluded.
        return excludedWaveIds.Count > 0 ? JSON.JsonEncode(excludedWaveIds) : "";
      }

    #region Properties

    /// <summary>
    ///   Gets the last exception
    /// </summary>
    /// <value>The last collection exception.</value>
    public Exception LastException { get; private set; }

      #endregion

      /// <summary>
      /// Persists unselected waves by Order, for example "&lt;Waves ExcludedItems=\"2;5\"/&gt;". It
      /// returns an empty string when none is excluded, which InitWithExcludedItems reads back as
      /// keep all.
      /// </summary>
      public string ToXml()
      {
        IEnumerator<IWave> waveEnumerator = GetEnumerator();
        // Prepare exluded waves list
        string exludedWaveList = string.Empty;

        // Loop for all waves
        while (waveEnumerator.MoveNext())
        {
          // Not excluded then skip
          if (waveEnumerator.Current.IsSelected)
            continue;

          if (exludedWaveList != string.Empty)
            exludedWaveList += ";";

          exludedWaveList += waveEnumerator.Current.Order;
        }

        if (exludedWaveList == string.Empty)
          return string.Empty;

        return "<" + XmlWaves + " " + XmlAttExcludedItems + "=\"" + exludedWaveList + "\"/>";
      }

      public string ToJSON()
      {
        // In restricted portfolio mode, only waves in AllowedIds are written, even if they were
        // loaded through DefaultIds.
        var useOnlyAllowedWaveIds = _context != null && _context.Authentication == AuthenticationType.PortfolioLink && _context.PortfolioLink != null && _context.PortfolioLink.WavesEntity != null && _context.PortfolioLink.WavesEntity.Visibility == ePortfolioLinkEntityVisibility.SpecifiedOrProfiles;

        IEnumerator<IWave> enumerator = GetEnumerator();
        var jsonBuilder = new JSONBuilder();
        // Parse all waves and construct the json
        while (enumerator.MoveNext())
        {
          if (useOnlyAllowedWaveIds && !_context.PortfolioLink.WavesEntity.AllowedIds.Contains(enumerator.Current.Id))
            continue;

          jsonBuilder.Append(enumerator.Current.ToJSON());
        }
        return jsonBuilder.ToString();
      }
    }
    #endregion

    #region Wave
    private class Wave : IWave
    {
      #region Constructor

      public Wave(int id , int order, string name, DateTime startDate, DateTime middleDate, DateTime endDate, int interviewCount)
      {
        Id = id;
        Order = order;
        Name = name;
        // Every wave starts selected; exclusion is applied afterwards by the collection.
        IsSelected = true;
        StartDate = startDate;
        MiddleDate = middleDate;
        EndDate = endDate;
        InterviewCount = interviewCount;
      }
      #endregion
      #region Properties
  /// <summary>
  ///   Gets the wave identifier
  /// </summary>
  /// <value>The wave identifier.</value>
  public int Id { get; private set; }
      /// <summary>
      /// Indicates the order of the wave
      /// </summary>
      public int Order { get; private set; }
      /// <summary>
      /// Indicates the label of the wave
      /// </summary>
      public string Name { get; private set; }
      /// <summary>
      /// Indicates the start datetime of the wave
      /// </summary>
      public DateTime StartDate { get; private set; }
      /// <summary>
      /// Indicates the middle datetime of the wave
      /// </summary>
      public DateTime MiddleDate { get; private set; }
      /// <summary>
      /// Indicates the end datetime of the wave
      /// </summary>
      public DateTime EndDate { get; private set; }
      /// <summary>
      /// Indicates the count of interview of the wave
      /// </summary>
      public int InterviewCount { get; private set; }
      public bool IsSelected { get; set; }
      #endregion
      public string ToJSON()
      {
        var json = new JSONBuilder();
        json.OpenObject();
        // The id is written as a JSON number through the double overload.
        json.Append("id", (double)Id);
        json.Append("name", Name);
        json.Append("visible", IsSelected);

        json.CloseObject();
        return json.ToString();
      }
    }
    #endregion
  }
  #endregion
}
