/*
 * Exposes a stored authorization: a Definition string, an int permission for each key, and access
 * checks that take one, two or three string keys.
 */
using System.Data.SqlClient;

using MelveZo;
using TelneNo;

namespace LorreLio
{
    public interface IAuthorization : IDbObject
    {
        string Definition { get; set; }

        int GetPermission(string key);
        bool IsAccessible(string key);
        bool IsAccessible(string parentKey, string key);
        bool IsAccessible(string parentKey, string subKey, string key);
    }
}
