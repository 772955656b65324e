/*
 * Three sharing exceptions, each naming the object's friendly type. One is for applying a
 * permission higher than the current user's. The other two are for sharing an object that has not
 * been saved yet, or reading its sharing, and their messages ask the user to save it first.
 */
using System;
using VelsaTix.DataAccessLayer;

namespace VelsaTix.Exceptions
{
    public class CouldNotApplyHigherPermissionException : Exception
    {
        public CouldNotApplyHigherPermissionException(IDbObject dbObject) : base(
            string.Format("Could not apply permission on  {0} higher to the current user permission.",
                          dbObject.FriendlyTypeName))
        {
        }
    }

    public class CouldNotSaveSharingItemNotSavedException : Exception
    {
        public CouldNotSaveSharingItemNotSavedException(IDbObject dbObject) : base(
            string.Format("Could not share a non-existing `{0}`, please save it before.", dbObject.FriendlyTypeName))
        {
        }
    }

    public class CouldNotAccessSharingItemNotSavedException : Exception
    {
        public CouldNotAccessSharingItemNotSavedException(IDbObject dbObject) : base(
            string.Format("Could not access sharing of non-existing `{0}`, please save it before.",
                          dbObject.FriendlyTypeName))
        {
        }
    }
}
