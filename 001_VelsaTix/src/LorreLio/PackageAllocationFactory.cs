using System.Collections.Generic;
using System.Linq;

namespace LorreLio
{
    /// <summary>
    /// A factory class for Package Allocation objects.
    /// </summary>
    public static class PackageAllocationFactory
    {
        /// <summary>
        /// Gets a list of Package Allocation instances for the company to which the current user belong to.
        /// </summary>
        /// <param name="currentUserId"></param>
        /// <returns></returns>
        public static List<PackageAllocation> GetPackageAllocationsForCompany(int currentUserId)
        {
            User currentUser = new User(currentUserId);
            // The level text must match a case label in the collection constructor exactly, and
            // the match is case-sensitive.
            PackageAllocationCollection packageAlloc = new PackageAllocationCollection(currentUser, "company");
            if (packageAlloc == null)
            {
                return null;
            }
            return packageAlloc.ToList();
        }
        
        /// <summary>
        /// Gets a list of Package Allocation instances for the group to which the current user belong to.
        /// </summary>
        /// <param name="currentUserId"></param>
        /// <returns></returns>
        public static List<PackageAllocation> GetPackageAllocationsForGroup(int currentUserId)
        {
            // The user's own GroupId is used, so only that one group's allocations are listed.
            User currentUser = new User(currentUserId);
            PackageAllocationCollection packageAlloc = new PackageAllocationCollection(currentUser, "group");
            if (packageAlloc == null)
            {
                return null;
            }
            return packageAlloc.ToList();
        }

        /// <summary>
        /// Gets a list of Package Allocation instances for the given user.
        /// </summary>
        /// <param name="currentUserId"></param>
        /// <returns></returns>
        public static List<PackageAllocation> GetPackageAllocationsForUser(int currentUserId)
        {
            User currentUser = new User(currentUserId);
            PackageAllocationCollection packageAlloc = new PackageAllocationCollection(currentUser, "user");
            if (packageAlloc == null)
            {
                return null;
            }
            return packageAlloc.ToList();
        }
        
        /// <summary>
        /// Gets an empty collection of package allocation instances.
        /// </summary>
        /// <returns></returns>
        public static PackageAllocationCollection GetEmptyCollection()
        {
            return new PackageAllocationCollection();
        }
    }
}
