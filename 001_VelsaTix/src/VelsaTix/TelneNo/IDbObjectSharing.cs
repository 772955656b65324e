/*
 * A stored object that can also read its user sharings and save or delete a batch of them.
 */
using MelveZo;

namespace VelsaTix.TelneNo
{
    public interface IDbObjectSharing : IDbObject
	{
		LorreLio.IUserSharingCollection GetSharings();
        bool SaveSharing(LorreLio.IUserSharingBaseCollection collection);
        bool DeleteSharing(LorreLio.IUserSharingBaseCollection collection);
	}
}
