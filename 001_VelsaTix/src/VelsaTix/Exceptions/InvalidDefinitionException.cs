/*
 * Exception for an invalid definition that names the object's friendly type. The second
 * constructor appends extra detail after a period, as in "Invalid chart definition. reason".
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class InvalidDefinitionException : Exception
    {
        public InvalidDefinitionException(IDbObject dbObject) : base(string.Format("Invalid {0} definition", dbObject.FriendlyTypeName))
        {
        }

        public InvalidDefinitionException(IDbObject dbObject, string message) : base(string.Format("Invalid {0} definition. {1}", dbObject.FriendlyTypeName,
                                                                                                   message))
        {
        }
    }
}
