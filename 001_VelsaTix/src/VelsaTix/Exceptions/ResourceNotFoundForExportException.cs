/*
 * Exception for a missing export resource; the message quotes the resource name and gives the
 * friendly type of the object being exported.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class ResourceNotFoundForExportException : Exception
    {
        public ResourceNotFoundForExportException(IDbObject dbObject, string resourceName) : base(
            string.Format("Could not find the `{0}` resource to export {1}.", resourceName,
                          dbObject.FriendlyTypeName))
        {
        }
    }
}
