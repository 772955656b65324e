/*
 * Three sizing modes: a default, no resizing, and automatic resizing.
 */
namespace AlleVan
{
    public enum eAutoSizeMode
    {
        Default,
        DontResize,
        AutoResize
    }
}
