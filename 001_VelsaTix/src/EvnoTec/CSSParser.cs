/*
 * Splits a style sheet into selector blocks and keeps one CSSSelector per normalized selector
 * name, found case-insensitively by name or by position.
 */
using System;
using MelveZo;

namespace EvnoTec
{
	[Serializable()]
	public class CSSParser : ICSSParser
	{
		private string m_strDefinition = string.Empty;
		private HashList m_Selectors = new HashList();

		public CSSParser(string Definition)
		{
			m_strDefinition = Definition;
			Parse();
		}

		private void Parse()
		{
			// Line breaks and tabs are removed so blocks split cleanly on braces; spaces stay.
			string s = m_strDefinition.Replace("\r", string.Empty);
			s = s.Replace("\n", string.Empty);
			s = s.Replace("\t", string.Empty);

			string[] arrStyles = s.Split('}');
			for (int i = 0; i < arrStyles.Length; i++)
			{
				if (arrStyles[i] == string.Empty)
					continue;

				string[] arrStyle = arrStyles[i].Split('{');
				// Only chunks with exactly one '{' are used; others are skipped silently.
				if (arrStyle.Length == 2)
				{
					if (arrStyle[0] == string.Empty)
						continue;

					// E.g. " .title " becomes "TITLE"; a later block with the same name replaces
					// the earlier one.
					string Name = arrStyle[0].Replace(".", string.Empty).ToUpper().Trim();
					if (m_Selectors.ContainsKey(Name))
						m_Selectors[Name] = new CSSSelector(Name, arrStyle[1]);
					else
						m_Selectors.Add(Name, new CSSSelector(Name, arrStyle[1]));
				}
			}
		}

		#region Public Property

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

		public ICSSSelector this[string Name]
		{
			get 
			{
				// Only upper-cased here, not trimmed or stripped of dots, so look up "title", not
				// ".title".
				string ClassName = Name.ToUpper();
				if (m_Selectors.ContainsKey(ClassName))
					return (ICSSSelector) m_Selectors[ClassName];
				return null; 
			}
			set
			{
				string ClassName = Name.ToUpper();
				if (m_Selectors.ContainsKey(ClassName))
					m_Selectors[ClassName] = value;
				else
					m_Selectors.Add(ClassName, value);
			}
		}

		public bool Contains(string Name)
		{
			return m_Selectors.ContainsKey(Name.ToUpper());
		}

		public int Count 
		{
			get{ return m_Selectors.Count; }
		}

		#endregion
	}
}
