/*
 * Exception warning of a possible duplicate; the message gives the object's Name and friendly
 * type.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class RiskDuplicate : Exception
    {
        public RiskDuplicate(IDbObject dbObject) : base(string.Format("Risk of duplicate `{0}` {1}.", dbObject.Name, dbObject.FriendlyTypeName))
        {
        }
    }
}
