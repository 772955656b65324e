/*
 * Exception whose message gives the friendly type name of a default item that could not be
 * removed.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class CouldNotDeleteDefaultItemException : Exception
    {
        public CouldNotDeleteDefaultItemException(IDbObject dbObject)
            : base(string.Format("Could not remove the default {0}", dbObject.FriendlyTypeName))
        {
        }
    }
}
