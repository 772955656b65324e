namespace VelsaTix.Survey.Scripting
{
    #region IEvroZoContextBase
    /// <summary>
    /// This interface represents the base specification for the context of the Syvonix script interpretter.
    /// </summary>
    public interface IEvroZoContextBase
    {
        #region Properties

        /// <summary>
        /// This property represents the input received to be interpreted.
        /// </summary>
        object Input { get; set; }

        /// <summary>
        /// This property represents the output of the Syvonix script interpretter.
        /// </summary>
        object Output { get; set; }

        #endregion
    }
    #endregion

    #region EvroZoContextBase
    /// <summary>
    /// This abstract class represents the base implementatation for the context of the Syvonix script interpretter.
    /// </summary>
    public abstract class EvroZoContextBase : IEvroZoContextBase
    {
        #region Members
        /// <summary>
        /// This member is the input of the Syvonix script interpretter.
        /// </summary>
        object m_Input = null;

        /// <summary>
        /// This member the output of the Syvonix script interpretter.
        /// </summary>
        object m_Output = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Unique constructor for the Syvonix script interpretter.
        /// </summary>
        protected EvroZoContextBase()
        {
        }
        #endregion

        #region IEvroZoContextBase Members

        /// <summary>
        /// These are plain storage. InterpreterBase copies Output into Input between keywords.
        /// </summary>
        public object Input { get { return m_Input; } set { m_Input = value; } }
        public object Output { get { return m_Output; } set { m_Output = value; } }

        #endregion
    }
    #endregion
}
