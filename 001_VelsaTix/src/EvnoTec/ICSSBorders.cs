/*
 * An internal set of borders that is itself a border and adds four sides, reachable by name or
 * through an indexer keyed on CSSBorders.ePosition.
 */
namespace EvnoTec
{
    internal interface ICSSBorders : ICSSBorder
    {
        ICSSBorder Bottom { set; get; }
        ICSSBorder Left { set; get; }
        ICSSBorder Right { set; get; }
        ICSSBorder this[CSSBorders.ePosition Position] { set; get; }
        ICSSBorder Top { set; get; }
    }
}
