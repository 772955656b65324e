/*
 * An indexed, counted list of IDbObject entries, with Remove and Restore by table name and id, a
 * RemoveAll, and the last exception.
 */
using MelveZo;

namespace TelneNo
{
    public interface IRecycleBin
    {
        IDbObject this[int Index] { get; }
        bool Remove(string TableName, int Id);
        bool Restore(string TableName, int Id);
        bool RemoveAll();
        int Count { get; }
        System.Exception LastException { get; }
    }
}
