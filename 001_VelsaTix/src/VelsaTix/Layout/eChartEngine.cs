/*
 * Chart engines a chart template can target; implicit values run 0 to 2.
 */
namespace VelsaTix.Layout
{
  public enum eChartEngine
  {
    DeprecatedNevron,
    
    DeprecatedDundas,
    
    Javascript
  }
}
