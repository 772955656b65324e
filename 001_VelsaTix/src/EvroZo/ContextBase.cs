/*
 * Holds an untyped input value and an untyped output value for subclasses to inherit; both start
 * null and can be read or replaced at any time.
 */
namespace EvroZo
{
    public abstract class ContextBase : IContext
    {
        #region Variable(s)

        private object m_Input;
        private object m_Output;

        #endregion Variable(s)

        #region Property(ies)

        public object Input
        {
            get { return m_Input; }
            set { m_Input = value; }
        }

        public object Output
        {
            get { return m_Output; }
            set { m_Output = value; }
        }

        #endregion Property(ies)
    }
}
