using System;
using System.Collections;

using VelsaTix.Core;

namespace VelsaTix.Survey.Scripting
{
    #region IKeyword
    /// <summary>
    /// This interface represents the specification of a keyword for the Syvonix scripting language. 
    /// </summary>
    public interface IKeyword
    {
        #region Methods

        /// <summary>
        /// This method is to be overriden by the user. It represent the action to
        /// take for the keyword recognized. For instance Date or text or other Syvonix Scripting Language keywords.
        /// </summary>
        /// <param name="evroZoContextBase">Contains the current Syvonix Scripting Language script expression</param>
        /// <returns>Returns a Syvonix Scripting Language script expression</returns>
        IEvroZoContextBase Interpret(IEvroZoContextBase evroZoContextBase);
        #endregion
    }
    #endregion

    #region KeywordBase
    /// <summary>
    /// This abstract class represents an expression of an Syvonix Scripting Language keyword.
    /// </summary>
    public abstract class KeywordBase : IKeyword, IInterpreter
    {
        #region Members
        /// <summary>
        /// Holds the keyword texts, each matched through ToString(). They are replaced in list
        /// order.
        /// </summary>
        ArrayList m_arrKeywords = new ArrayList();
        #endregion

        #region Constructor
        protected KeywordBase(VelsaTix.Core.IContext context)
        {
            Context = context;
        }

        #endregion

        #region Protected
        protected readonly VelsaTix.Core.IContext Context;

        protected ArrayList Keywords
        {
            get { return m_arrKeywords; }
            set { m_arrKeywords = value; }
        }

        #endregion

        #region IInterpreter Members
        /// <summary>
        /// Replaces every occurrence of each listed keyword with GetInterpretation. The input is
        /// read from Input, and the result is written to Output of the same context object that is
        /// returned.
        /// </summary>
        public virtual IEvroZoContextBase Interpret(IEvroZoContextBase evroZoContextBase)
        {
            IEvroZoContextBase context = evroZoContextBase;
            string intput = evroZoContextBase.Input.ToString();
            for (int i = 0; i < m_arrKeywords.Count; i++)
            {
                // The search is culture-sensitive IndexOf, while Replace below is ordinal.
                if (intput.IndexOf(m_arrKeywords[i].ToString()) == -1)
                {
                    continue;
                }
                // GetInterpretation receives the original context on every call, not the partially
                // replaced text. Text produced by an earlier replacement can still be matched by a
                // later keyword.
                intput = intput.Replace(m_arrKeywords[i].ToString(), GetInterpretation(evroZoContextBase));
            }

            context.Output = intput;
            return context;
        }

        protected abstract string GetInterpretation(IEvroZoContextBase evroZoContextBase);
        #endregion
    }
    #endregion

    #region IInterpreter
    /// <summary>
    /// This interface represents the specification for the Syvonix script interpretter.
    /// </summary>
    public interface IInterpreter
    {
        #region Methods

        /// <summary>
        /// This method goes through the list of expressions and executes each interpret function of each expression.
        /// </summary>
        /// <param name="evroZoContextBase"></param>
        /// <returns>Upon completion, returns an interpreted script expression</returns>
        IEvroZoContextBase Interpret(IEvroZoContextBase evroZoContextBase);

        #endregion
    }

    /// <summary>
    /// This class represents the base implementation for the Syvonix scripting language.
    /// In the cas of the Syvonix system, the language interpretter or core, has been split into smaller units.
    /// This class represents a refactored part of a core expression or interpretter for the Syvonix Scripting Language.
    /// </summary>
    public abstract class InterpreterBase : IInterpreter
    {
        #region Nested Classes

        /// <summary>
        /// This class represents a list of expressions for the script interpretter.
        /// </summary>
        class KeywordsCollection : BasicListBase<IKeyword>
        {

        }

        #endregion Nested Classes

        #region Members

        /// <summary>
        /// This member represents a list of expressions.
        /// </summary>
        protected IBasicList<IKeyword> KeywordsList = new KeywordsCollection();

        #endregion

        #region Constructors
        /// <summary>
        /// Unique constructor for the Syvonix script interpretter.
        /// </summary>
        protected InterpreterBase()
        {
        }
        #endregion

        #region IInterpreter Methods

        /// <summary>
        /// This method goes through the list of expressions and executes each interpret function of each expression.
        /// </summary>
        /// <param name="evroZoContextBase"></param>
        /// <returns>Upon completion, returns an interpreted script expression</returns>
        public virtual IEvroZoContextBase Interpret(IEvroZoContextBase evroZoContextBase)
        {
            IEvroZoContextBase context = evroZoContextBase;
            // Keywords run in list order. Each keyword's Output becomes the next keyword's Input,
            // so reordering KeywordsList changes the result.
            foreach (IKeyword keyword in KeywordsList)
            {
                context = keyword.Interpret(context);
                context.Input = context.Output;
            }
            return context;
        }

        #endregion
    }
    #endregion
}
