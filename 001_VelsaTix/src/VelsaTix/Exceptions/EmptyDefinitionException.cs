/*
 * Exception for an empty definition; the message gives the object's friendly type name.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class EmptyDefinitionException : Exception
    {
        public EmptyDefinitionException(IDbObject dbObject)
            : base(string.Format("Empty {0} definition", dbObject.FriendlyTypeName))
        {
        }
    }
}
