/*
 * Version identifiers: V5 is 0, later ones 100 to 103, Latest equals V6039.
 */
namespace LorreLio
{
    public enum RightVersion
    {
        V5 = 0,
        V6022 = 100,
        V6036 = 101,
        V6038 = 102,
        V6039 = 103,
        Latest = V6039
    }
}
