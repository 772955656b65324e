/*
 * Repeat unit of an ITaskPeriodicity; implicit values run from None 0 to Minute 4.
 */
namespace VelsaTix.Process
{
  public enum eTaskFrequence
  {
    None,
  
    Month,
  
    Week,
  
    Day,
  
    Minute
  }
}
