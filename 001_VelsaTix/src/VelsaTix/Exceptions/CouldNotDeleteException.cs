/*
 * Exception for a failed delete; its message uses the database object's friendly type name.
 */
using System;

using VelsaTix.DataAccessLayer;


namespace VelsaTix.Exceptions
{
    public class CouldNotDeleteException : Exception
    {
        public CouldNotDeleteException(IDbObject dbObject)
            : base(string.Format(@"Could not delete the {0}", dbObject.FriendlyTypeName))
        {
        }
    }
}
