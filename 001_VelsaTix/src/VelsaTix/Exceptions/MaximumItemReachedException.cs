/*
 * Exception raised when an item limit is reached; the message gives the object's friendly type
 * name.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class MaximumItemReachedException : Exception
    {
        public MaximumItemReachedException(IDbObject dbObject) : base(string.Format("Maximum number of allowed {0} was reached.", dbObject.FriendlyTypeName))
        {
        }
    }
}
