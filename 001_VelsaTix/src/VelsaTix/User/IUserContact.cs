using VelsaTix.Core;

namespace VelsaTix.User
{
    /// <summary>
    /// Interface to describe a Contact
    /// </summary>
    public interface IUserContact : IJSONTransformable
    {
        /// <summary>
        /// Type
        /// </summary>
        int Type { get; }

        /// <summary>
        /// Id
        /// </summary>
        int Id { get; }

        /// <summary>
        /// GUID
        /// </summary>
        string GUID { get; }

        /// <summary>
        /// Name
        /// </summary>
        string Name { get; }
    }
}
