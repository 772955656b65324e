/*
 * Says whether a moved item goes before or after its target.
 */
namespace VelsaTix.Core
{
    public enum MoveDirection
    {
        Before,
        After
    }
}
