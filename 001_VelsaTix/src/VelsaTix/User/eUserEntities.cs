/*
 * Declares the rights version numbers, the user entity kinds and the sharing JSON keys.
 */
using System.Xml.Serialization;

namespace VelsaTix.User
{
    public enum RightVersion
    {
        V5 = 0,
        V6022 = 100,
        V6036 = 101,
        V6038 = 102,
        V6039 = 103,

        /// <summary>
        /// Latest is an alias equal to V6039 (103); a newer version needs this alias moved to it.
        /// </summary>
        Latest = V6039,
    }

    /// <summary>
    /// No member is 0, so default(UserEntityType) matches none of them.
    /// </summary>
    public enum UserEntityType
    {
        All = 4,
        Company = 3,
        Group = 2,
        User = 1
    }

    public static class eJSONUserSharing
    {
        public const string Permission = "permission";
        public const string Resharing = "resharing";
        public const string Writable = "writable";
    }
}
