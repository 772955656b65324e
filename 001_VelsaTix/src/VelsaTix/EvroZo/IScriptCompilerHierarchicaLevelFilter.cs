/*
 * A single check that decides from a string key whether an item is visible.
 */
namespace VelsaTix.EvroZo
{
    public interface IScriptCompilerHierarchicaLevelFilter
    {
        bool IsVisibleItem (string key);
    }
}
