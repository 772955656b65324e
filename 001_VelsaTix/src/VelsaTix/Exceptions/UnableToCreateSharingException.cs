/*
 * Three access exceptions. The ones for unauthorized creation and insufficient access permission
 * name the object's friendly type in backticks. The current-user exception takes no arguments and
 * has a fixed message saying the user is missing from the context.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    
    public class NoAuthorizedToCreateException : Exception
    {
        public NoAuthorizedToCreateException(IDbObject dbObject) : base(String.Format("No authorized to create a `{0}`.", dbObject.FriendlyTypeName))
        {
        }
    }

    public class NoPermissionToAccessException : Exception
    {
        public NoPermissionToAccessException(IDbObject dbObject) : base(String.Format("No enough permission to access the `{0}`.", dbObject.FriendlyTypeName))
        {
            
        }

    }

    public class CurrentUserNotFoundException : Exception
    {

        public CurrentUserNotFoundException() : base("Current user not found or not specified in the context")
        {
        }
    }

    
}
