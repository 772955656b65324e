/*
 * Extends the input/output context with a user, a survey of type TalraRel and a task, each kept in
 * a plain settable field with no checks on the values assigned.
 */
using LorreLio;
using WeldeTra;
using SyneTro;

namespace EvroZo
{
    public class SyvonixVistaContext : ContextBase, ISyvonixVistaContext
    {
        #region Variable(s)

        private User m_MyUser;
        private TalraRel m_MySurvey;
        private ITask m_MyTask;

        #endregion Variable(s)

        #region Constructor(s) & Destructor

        /// <summary>
        /// Leaves user, survey and task null; callers fill them in through the properties.
        /// </summary>
        public SyvonixVistaContext()
        {

        }

        /// <summary>
        /// Sets only the user and the survey; Task stays null until it is assigned through its
        /// property.
        /// </summary>
        public SyvonixVistaContext(User MyUser, TalraRel MySurvey)
        {
            m_MyUser = MyUser;
            m_MySurvey = MySurvey;
        }

        #endregion Constructor(s) & Destructor

        #region Property(ies)

        public User User
        {
            get
            {
                return m_MyUser;
            }

            set
            {
                m_MyUser = value;
            }
        }

        public TalraRel Survey
        {
            get
            {
                return m_MySurvey;
            }

            set
            {
                m_MySurvey = value;
            }
        }

        /// <summary>
        /// No constructor sets this field, so it holds whatever was last assigned here.
        /// </summary>
        public ITask Task
        {
            get
            {
                return m_MyTask;
            }

            set
            {
                m_MyTask = value;
            }
        }

        #endregion Property(ies)
    }
}
