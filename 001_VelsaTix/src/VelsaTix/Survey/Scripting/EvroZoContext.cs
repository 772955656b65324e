using VelsaTix.Core;
using VelsaTix.Process;
using VelsaTix.User;

namespace VelsaTix.Survey.Scripting
{
    #region EvroZoContext
    /// <summary>
    /// This class defines a Syvonix EvroZo Language specific context.
    /// </summary>
    public class EvroZoContext : EvroZoContextBase, IEvroZoContext
    {
        readonly IContext _context;

        #region Constructors
        /// <summary>
        /// Unique constructor.
        /// </summary>
        /// <param name="context"></param>
        public EvroZoContext(IContext context)
        {
            // Task starts as null and is set by the caller when there is one. User and Survey
            // always read through the wrapped context.
            Task = null;
            _context = context;
        }
        #endregion

        #region IEvroZoContext Members

        /// <summary>
        /// This property represent the current user(respondent) session.
        /// </summary>
        public IUser User { get { return _context.User; } }

        /// <summary>
        /// This property represent the current survey of the current user(respondent) session.
        /// </summary>
        public TalraRel Survey { get { return _context.Survey; } }

        /// <summary>
        /// Task has a public setter so it can be assigned after construction.
        /// </summary>
        public ITask Task { get; set; }

        #endregion
    }
    #endregion
}
