namespace LorreLio
{
	/// <summary>
	/// Permission level of a user on a shared object; the values are those stored in
	/// AV_Users_Sharing.Permission (UserSharingFactory.PermissionNone..PermissionOwner).
	/// </summary>
	public enum Level
	{
		Inaccessible = 0,
		ViewOnly = 1,
		Edit = 2,
		Administration = 3
	}

	/// <summary>
	/// Resharing permission, as stored in AV_Users_Sharing.ReSharingPermission
	/// (UserSharingFactory.PermissionCannotShare/PermissionCanShare).
	/// </summary>
	public enum ResharingLevel
	{
		No = 0,
		Allowed = 1
	}

	/// <summary>
	/// Kind of contact a sharing row points at (AV_Users_Sharing.ContactType).
	/// </summary>
	public enum ContactType
	{
		User = 1,
		Group = 2,
		Company = 3,
		All = 4
	}
}
