/*
 * Exception for a denied save. GetDefaultDetails builds a longer text with the object's name in
 * backticks, while the exception message gives only the friendly type name.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class NoPermissionToSaveException : Exception
    {
        public static string GetDefaultDetails(IDbObject dbObject)
        {
            return string.Format("No enough permissions to save `{0}` {1} item", dbObject.Name,
                                 dbObject.FriendlyTypeName);
        }

        public NoPermissionToSaveException(IDbObject dbObject) : base(String.Format("No enough permissions to save the {0} item", dbObject.FriendlyTypeName))
        {
        }
    }
}
