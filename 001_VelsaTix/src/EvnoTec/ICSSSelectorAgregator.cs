/*
 * A selector that also accepts another selector through Merge.
 */
namespace EvnoTec
{
    public interface ICSSSelectorAgregator: ICSSSelector
    {
        void Merge(ICSSSelector Selector);

    }
}
