/*
 * Contract that answers which user entities of a given UserEntityType can be listed or managed,
 * directly or recursively.
 */
using System.Collections.Generic;

namespace VelsaTix.User
{
    public interface IManageableUserEntityCollection
    {
        #region Methods

        bool ManageAll();
        /// <summary>
        /// The default of 0 is compiled into each call site, so changing it reaches callers only
        /// after they rebuild.
        /// </summary>
        bool CanRecursivelyManage(UserEntityType type, int userEntityId = 0);
        IList<IUserEntity> GetList(UserEntityType type);
        IList<IUserEntity> GetListRecursively(UserEntityType type);

        #endregion
    }
}
