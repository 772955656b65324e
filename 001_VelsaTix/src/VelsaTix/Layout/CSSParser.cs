/*
 * Splits a stylesheet string into named CSSSelector objects once, in the constructor, and keeps
 * them in a HashList. Each selector is keyed by its uppercase name with dots removed. The indexers
 * and Contains uppercase the name they are given, so lookups ignore case, but they do not strip
 * dots. A later rule with the same name replaces the earlier selector rather than merging with it.
 */
using System;
using VelsaTix.Core;
using HashList = MelveZo.HashList;

namespace VelsaTix.Layout
{
	[Serializable()]
	public class CSSParser : ICSSParser
	{
		#region Private members
		private string m_strDefinition = string.Empty;
		private HashList m_Selectors = new HashList();
		#endregion
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="Definition">The CSS definition</param>
		public CSSParser(string Definition)
		{	
			m_strDefinition = Definition;
			Parse();
		}
		#endregion
		#region Parse
		/// <summary>
		/// Parse CSS definition
		/// </summary>
		private void Parse()
		{
			// Line breaks and tabs are removed before splitting on '}', so a rule may span lines.
			// Example: ".title{color:red}.body{font-size:12px}" splits into ".title{color:red",
			// ".body{font-size:12px" and an empty tail that is skipped. The first part then splits
			// on '{' into ".title" and "color:red".
			string strDefinition = m_strDefinition.Replace("\r",string.Empty);
			strDefinition = strDefinition.Replace("\n", string.Empty);
			strDefinition = strDefinition.Replace("\t",string.Empty);
			string[] arrayDefinitionLines = strDefinition.Split(new char[]{'}'});

			for(int i=0; i<arrayDefinitionLines.Length; i++)
			{
				if(arrayDefinitionLines[i] == string.Empty)
				{
					continue;
				}

				string[] arraySelectorNameValue = arrayDefinitionLines[i].Split(new char[] {'{'});
				// A chunk without exactly one '{' is dropped, as is one with an empty selector
				// part.
				if(arraySelectorNameValue.Length != 2)
				{
					continue;
				}

				if(arraySelectorNameValue[0] == string.Empty)
				{
					continue;
				}

				string strName = arraySelectorNameValue[0].Replace(".",string.Empty).ToUpper().Trim();
				if(m_Selectors.ContainsKey(strName))
				{
					m_Selectors[strName] = new CSSSelector(strName,arraySelectorNameValue[1]);
				}
				else
				{
					m_Selectors.Add(strName,new CSSSelector(strName,arraySelectorNameValue[1]));
				}
			}
		}
		#endregion
		#region ICSSParser Members
		/// <summary>
		/// Get the n-th CSSSelector
		/// </summary>
		public ICSSSelector this[int Index]
		{
			get
			{
				return (ICSSSelector)m_Selectors[Index];
			}
			set
			{
				m_Selectors[Index] = value;
			}
		}
		/// <summary>
		/// Get a CSSSelector using its name
		/// </summary>
		public ICSSSelector this[string Name]
		{
			get
			{
				// Only the name is uppercased here, so a caller must pass "title" rather than
				// ".title" to find the selector parsed from ".title".
				string strName = Name.ToUpper();
				if(!m_Selectors.ContainsKey(strName))
				{
					return null;
				}
				return (ICSSSelector)m_Selectors[strName];
			}
			set
			{
				string strName = Name.ToUpper();
				if(m_Selectors.ContainsKey(strName))
				{
					m_Selectors[strName] = value;
				}
				else
				{
					m_Selectors.Add(strName,value);
				}
			}
		}
		/// <summary>
		/// Tell if a specific selector is defined
		/// </summary>
		public bool Contains(string Name)
		{
			return m_Selectors.ContainsKey(Name.ToUpper());
		}
		/// <summary>
		/// Get the number of CSS Selectors defined
		/// </summary>
		public int Count
		{
			get
			{
				return m_Selectors.Count;
			}
		}
		#endregion
	}
}
