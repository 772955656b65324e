namespace DalnoVia
{
    /// <summary>
    /// Collects pairs of user and email id to notify. Start launches the pool tasks that handle
    /// them.
    /// </summary>
    public interface IMailPool
    {
        /// <summary>
        /// Add a user to notify about the mail notification request
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="emailId"></param>
        void Add(int userId, int emailId);

        /// <summary>
        /// Add a list of user to notify about the mail notification request
        /// </summary>
        /// <param name="userIds"></param>
        /// <param name="emailId"></param>
        void Add(string[] userIds, int emailId);

        /// <summary>
        /// Launch the pool tasks
        /// </summary>
        void Start();
    }
}
