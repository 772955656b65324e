/*
 * Exception for an export whose output stream is null; the message gives the object's name and
 * friendly type.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class NullOutputStreamForExportException : Exception
    {
        public NullOutputStreamForExportException(IDbObject dbObject) : base(
            string.Format("Could not export the `{0}` {1}, the output stream is null.", dbObject.Name,
                          dbObject.FriendlyTypeName))
        {
        }
    }
}
