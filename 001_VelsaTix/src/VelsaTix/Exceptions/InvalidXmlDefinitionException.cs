/*
 * Two exceptions for bad XML definitions, both naming the object's friendly type. The first has a
 * variant that keeps the underlying exception as InnerException without adding its text to the
 * message. The second reports a wrong root node.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class InvalidXmlDefinitionException : Exception
    {
        public InvalidXmlDefinitionException(IDbObject dbObject) : base(
            string.Format("Invalid {0} xml definition.", dbObject.FriendlyTypeName))
        {
        }

        public InvalidXmlDefinitionException(IDbObject dbObject, Exception innerException) : base(
            string.Format("Invalid {0} xml definition.", dbObject.FriendlyTypeName), innerException)
        {
        }
    }

    public class InvalidRootXmlDefinitionException : Exception
    {
        public InvalidRootXmlDefinitionException(IDbObject dbObject) : base(
            string.Format("Invalid xml root node in {0} definition.", dbObject.FriendlyTypeName))
        {
        }
    }
}
