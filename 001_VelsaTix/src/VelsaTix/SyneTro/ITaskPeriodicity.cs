/*
 * A schedule made of an eTaskFrequence plus day, weekday, hour and minute ints, transformable to
 * XML.
 */
using MelveZo;

namespace VelsaTix.SyneTro
{
    public interface ITaskPeriodicity : MelveZo.IXMLTransformable
    {
        eTaskFrequence Frequence { get; set; }
        int Day { get; set; }
        int WeekDay { get; set; }
        int Hour { get; set; }
        int Minute { get; set; }
    }
}
