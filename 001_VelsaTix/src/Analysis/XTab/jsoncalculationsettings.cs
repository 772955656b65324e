/*
 * Holds three options: a dimension choice, an include-totals flag and a verbose flag. They are set
 * through optional constructor arguments and can be changed afterwards through matching read-write
 * properties.
 */
using System.Linq;
using System.Web;

namespace Analysis.XTab 
{
  public class JSONCalculationSettings
  {
    private eJSONCalculationDimension _dimension;
    private bool _includeTotals;
    private bool _verbose;

    /// <summary>
    /// Called with no arguments, the dimension is eJSONCalculationDimension.All and both flags are
    /// false.
    /// </summary>
    public JSONCalculationSettings(eJSONCalculationDimension Dimension = eJSONCalculationDimension.All,
                                    bool IncludeTotals = false,
                                    bool ForXTab = false, 
                                    bool Verbose = false)
    {
      _dimension = Dimension;
      _includeTotals = IncludeTotals; 
      _verbose = Verbose;
    }

    #region Properties

    public eJSONCalculationDimension Dimension
    {
      get { return _dimension; }
      set { _dimension = value; }
    }

    public bool IncludeTotals
    {
      get { return _includeTotals; }
      set { _includeTotals = value; }
    }

    public bool Verbose
    {
      get { return _verbose; }
      set { _verbose = value; }
    }

    #endregion
  }
}
