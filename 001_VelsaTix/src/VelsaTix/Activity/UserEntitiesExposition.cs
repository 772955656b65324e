namespace VelsaTix.Activity
{
    /// <summary>
    /// How much of the users' activity a user may see.
    /// </summary>
    public static class UserEntitiesExposition
    {
        /// <summary>
        /// The levels of the "activity" permission (Authorization.GetPermission): Nothing sees no
        /// activity, User only their own, Manager that of the users they manage.
        /// </summary>
        public enum ManagementPermission
        {
            Nothing = 0,
            User = 1,
            Manager = 2
        }
    }
}
