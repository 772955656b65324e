/*
 * Contract for an authorization object that holds a Definition string and answers permission and
 * access queries by key, with IsAccessible overloads taking one, two or three keys.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using System.Security.Cryptography;

namespace VelsaTix.User
{
    public interface IAuthorization : IDbObject, IExceptionnable, IMd5
    {
        string Definition { get; set; }

        int GetPermission(string key);
        bool IsAccessible(string key);
        bool IsAccessible(string parentKey, string key);
        bool IsAccessible(string parentKey, string subKey, string key);
    }
}
