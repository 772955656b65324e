namespace VelsaTix.Survey
{
    /// <summary>
    /// Codes of the standard calculations (CalculationFactory.GetCalculation(context, code)).
    /// Sum is the flat count: the (weighted) sum of the interviews of each response.
    /// </summary>
    public enum eCalculation
    {
        Sum = 0
    }
}
