/*
 * Read-only view of a user entity typed by UserEntityType, with id, GUID, name and deleted flag.
 */
using VelsaTix.Core;
using System;

namespace VelsaTix.User
{
    public interface IUserEntity : IJSONTransformable
    {
        #region Properties

        UserEntityType Type { get; }
        int Id { get; }
        string GUID { get; }
        string Name { get; }
        bool IsDeleted { get; }

        #endregion
    }
}
