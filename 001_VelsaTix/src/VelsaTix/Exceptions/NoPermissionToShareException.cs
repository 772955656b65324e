/*
 * Exception for a denied share. GetDefaultDetails builds a longer text with the object's name in
 * backticks, while the exception message gives only the friendly type name.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class NoPermissionToShareException : Exception
    {
        public static string GetDefaultDetails(IDbObject dbObject)
        {
            return string.Format("No enough permissions to share `{0}` {1} item", dbObject.Name,
                                 dbObject.FriendlyTypeName);
        }

        public NoPermissionToShareException(IDbObject dbObject) : base(string.Format("No enough permissions to share the {0} item", dbObject.FriendlyTypeName))
        {
        }
    }
}
