using System;
using System.Linq;
using MelveZo;
using LorreLio;
using TelneNo;

namespace DranoRo
{
  public enum eChartType
  {
    Column = 0,
    Bar = 1,
    Line = 2,
    Pie = 3,
    Area = 4,
    Doughnut = 5,
    Radar = 6,
    Spline = 7,
    Range = 8,
    /// <summary>
    /// FIRST and LAST are aliases of Column and Range for iterating over the chart types. A new
    /// type added after Range also needs LAST moved to it.
    /// </summary>
    FIRST = Column,
    LAST = Range
  }

  /// <summary>
  /// The numeric values are part of the contract, with NEVRON = 0 as the default for any engine
  /// left unset.
  /// </summary>
  public enum eChartEngine
  {
    NEVRON = 0,
    DUNDAS = 1,
    JAVASCRIPT = 2
  }

  /// <summary>
  /// The numeric value is what gets stored, so keep the existing numbers when adding formats.
  /// </summary>
  public enum eImageFormat
  {
    Png = 0,
    Svg = 1,
    Tiff = 2,
    Flash = 3,
    Jpeg = 4,
    Bmp = 5
  }

  public enum eAxis
  {
    X = 0,
    Y = 1
  }

  public enum eTemplateType
  {
    /// <summary>
    /// GUI templates are built from Definition and AJAXDefinition, while Custom templates are
    /// loaded from a chart template file.
    /// </summary>
    GUI = 0,
    Custom = 1
  }

  public enum eStackStyle
  {
    Stacked = 0,
    StackedPercent = 1
  }
  
  /// <summary>
  /// A Chart Template can be considered as a global Style for the chart. This also contains any 
  /// Axis and Annotation specific formatting
  /// </summary>
  public interface IChartTemplate : IDbObject, IExceptionnable, IMD5, IXMLTransformable, IJSONTransformableVerbosable
  {
    /// <summary>
    /// The style definition derived from the GUI
    /// </summary>
    string AJAXDefinition
    {
      set;
      get;
    }

    /// <summary>
    /// Definition of the template derived from the GUI
    /// </summary>
    IChartTemplateGUIDefinition Definition
    {
      set;
      get;
    }

    /// <summary>
    /// Image format of the chart
    /// </summary>
    eImageFormat ImageFormat
    {
      set;
      get;
    }

    /// <summary>
    /// Type of the template (GUI base or custom based)
    /// </summary>
    eTemplateType TemplateType
    {
      set;
      get;
    }

    /// <summary>
    /// Type of chart engine to be used for generating the charts
    /// </summary>
    eChartEngine ChartEngine
    {
      set;
      get;
    }

    /// <summary>
    /// Gets the full file path of the local chart template file.
    /// </summary>
    string GetTemplateFilePath();

    /// <summary>
    /// Loads the specfiied local Dundas chart file in the template.
    /// </summary>
    /// <param name="FilePath">A relative or absolute path to a file.</param>
    void LoadTemplateFile(string FilePath);
  }

  public interface IChartTemplateGUIDefinition : IXMLTransformable
  {
    /// <summary>
    /// Describes the type of the chart which will be rendered
    /// </summary>
    eChartType ChartType
    {
      set;
      get;
    }

    /// <summary>
    /// Is a 3D effect applied to the chart
    /// </summary>
    bool Is3dView
    {
      set;
      get;
    }

    /// <summary>
    /// Is this chart being loaded as a stackable chart. The purpose here is to place the series
    /// on top of each while also then needing to
    /// </summary>
    bool IsStack
    {
      set;
      get;
    }

    /// <summary>
    /// Only takes effect when IsStack is true.
    /// </summary>
    eStackStyle StackStyle
    {
      get;
      set;
    }

    /// <summary>
    /// Style of the chart. The interpretation depends on ChartEngine property. Dundas: modifications
    /// are made in the template fields directly, Custom: only styles are defined in the template the 
    /// the renderer should reference these and apply them to the rendered chart.
    /// </summary>
    int Style
    {
      // This is a plain int whose meaning depends on the chart engine, so the same number can look
      // different under Dundas and under a custom renderer.
      set;
      get;
    }

    /// <summary>
    /// Collection of fill effects
    /// </summary>
    IChartFillEffectCollection FillEffects
    {
       set;
       get;
    }

    #region Axis
    /// <summary>
    /// Axis collection of the chart which describe all the styles for each axis
    /// </summary>
    IChartAxisCollection Axis
    {
      set;
      get;
    }
    #endregion

    #region Annotation
    /// <summary>
    /// Annotation of the chart which describes the style of the annotations
    /// </summary>
    IChartAnnotation Annotation
    {
      set;
      get;
    }

    /// <summary>
    /// Chart annotation which describes the style of the Textual information placed
    /// on the chart which may contain detail of the chart (editable)
    /// </summary>
    IChartLegend Legend
    {
      get;
      set;
    }
    #endregion
  }

  /// <summary>
  /// The chart templates that a user may use, "No chart" first
  /// </summary>
  public interface IChartTemplateCollection : IBasicList<IChartTemplate>, IJSONTransformableVerbosable
  {
  }
}
