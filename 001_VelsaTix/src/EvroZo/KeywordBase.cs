/*
 * Replaces keywords found in a context's input text and chains several such replacements.
 * KeywordBase finds each of its keywords in Context.Input and puts the string from the subclass's
 * GetInterpretation in its place, then writes the result to Output. InterpreterBase runs its
 * keywords in list order. It copies each keyword's Output back into Input, so every later keyword
 * works on the text the earlier ones produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvroZo
{
    public abstract class KeywordBase : IKeyword, IInterpreter
    {
        /// <summary>
        /// Keywords are matched by their ToString() text, so any object whose string form is the
        /// placeholder text can be listed.
        /// </summary>
        private ArrayList m_arrKeywords = new ArrayList();

        protected ArrayList Keywords
        {
            get { return m_arrKeywords; }
            set { m_arrKeywords = value; }
        }

        #region Abstract for Keyword

        public virtual IContext Interpret(IContext Context)
        {
            IContext objContext = Context;

            string strOutput = Context.Input.ToString();

            for (int iIndex = 0; iIndex < m_arrKeywords.Count; iIndex++)
            {
                // Replace swaps every occurrence, ordinal. GetInterpretation receives the context
                // rather than the keyword. For example, Input "a {X} b {X}", keyword "{X}" and
                // interpretation "5" give "a 5 b 5".
                if (strOutput.IndexOf(m_arrKeywords[iIndex].ToString()) != -1)
                {
                    strOutput = strOutput.Replace(m_arrKeywords[iIndex].ToString(), GetInterpretation(Context));
                }
            }

            // Output is set on the same context object the caller passed in, which is also what is
            // returned.
            objContext.Output = strOutput;

            return objContext;
        }

        protected abstract string GetInterpretation(IContext Context);
        #endregion
    }

    public abstract class InterpreterBase : IInterpreter
    {
        #region Local class for KeywordCollection
        private class KeywordsCollection : MelveZo.BasicListBase<IKeyword>
        {
        }
        #endregion
        protected MelveZo.IBasicList<IKeyword> KeywordsList = new KeywordsCollection();

        #region Interpreter implementation
        public virtual IContext Interpret(IContext Context)
        {
            IContext objContext = Context;

            IEnumerator<IKeyword> objEnumerator = KeywordsList.GetEnumerator();
            while(objEnumerator.MoveNext())
            {
                objContext = objEnumerator.Current.Interpret(objContext);
                // Without this copy each keyword would start again from the original input, and
                // only the last keyword's replacements would survive.
                objContext.Input = objContext.Output;
            }

            return objContext;
        }

        #endregion
    }
}
