namespace VelsaTix.Exchange
{
  /// <summary>
  /// Queues mails to send: one user or several user ids, each paired with an email template id.
  /// Nothing is sent until Start is called.
  /// </summary>
  public interface IMailPool
  {
    /// <summary>
    /// Adds the mail pool items.
    /// </summary>
    /// <param name="userId">The user id.</param>
    /// <param name="emailId">The email id.</param>
    void Add(int userId, int emailId);

    /// <summary>
    /// Adds the mail pool items.
    /// </summary>
    /// <param name="userIds">The user ids.</param>
    /// <param name="emailId">The email id.</param>
    void Add(string[] userIds, int emailId);

    /// <summary>
    /// Starts this instance.
    /// </summary>
    void Start();
  }
}
