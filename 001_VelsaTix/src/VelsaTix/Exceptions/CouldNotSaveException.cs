/*
 * Exception for a failed save. It takes either a raw message or an object. With an object, the
 * message starts with its Name in backticks and its FriendlyTypeName, optionally followed by extra
 * text, e.g. "Could not save `Q1` survey. X".
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class CouldNotSaveException : Exception
    {
        public CouldNotSaveException(string message) : base(message)
        {
        }

        public CouldNotSaveException(IDbObject dbObject) : base(string.Format("Could not save `{0}` {1}.",
                                                                               dbObject.Name, dbObject.FriendlyTypeName))
        {
        }

        public CouldNotSaveException(IDbObject dbObject, string message) : base(string.Format(
            "Could not save `{0}` {1}. {2}",
            dbObject.Name, dbObject.FriendlyTypeName,
            message))
        {
        }
    }
}
