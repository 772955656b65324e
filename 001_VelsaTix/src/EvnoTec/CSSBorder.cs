/*
 * Holds one CSS border as type, pixel size and hex color, parsed from shorthand text and turned
 * back into text on demand.
 */
using System;
using MelveZo;

namespace EvnoTec
{
	[Serializable()]
	public class CSSBorder : ICSSBorder
	{
		private int m_nSize = 0;
		private string m_strDefinition = string.Empty;
		private string m_strType = "none";
		private string m_strHexaColor = "#000000";

		public CSSBorder(){}
		public CSSBorder(string Definition)
		{
			Parse(Definition);
		}

		/// <summary>
		/// Each space-separated token is classified: "1px solid red" gives Size 1, Type "solid" and
		/// the color mapped from "red"; empty tokens are skipped, and an empty definition keeps the
		/// defaults.
		/// </summary>
		protected void Parse(string Definition)
		{
			if (Definition == string.Empty)
				return;

			// Kept with its original casing and returned as is by GetDefinition.
			m_strDefinition = Definition;

			string[] arrProp = Definition.ToLower().Split(' ');
			for (int i = 0; i < arrProp.Length; i++)
			{
				if (arrProp[i] == "none" || arrProp[i] == "solid" || arrProp[i] == "dotted")
					m_strType = arrProp[i];
				else if (MathUsefull.IsNumber(arrProp[i].Replace("px", string.Empty)))
					m_nSize = MelveZo.Converter.ToInt(arrProp[i].Replace("px", string.Empty));
				else if (arrProp[i] != string.Empty)
					m_strHexaColor = MelveZo.HexaColor.FromNamedColor(arrProp[i]);
			}
		}

		#region Public Property

		public string Type
		{
			get{ return m_strType; }
			set{ m_strType = value; }
		}

		public string HexaColor
		{
			get{ return m_strHexaColor; }
			set{ m_strHexaColor = value; }
		}

		public int Size
		{
			get{ return m_nSize; }
			set{ m_nSize = value; }
		}		

		/// <summary>
		/// Builds "&lt;size&gt;px &lt;type&gt; &lt;color&gt;" once and caches it; Size 0 drops the
		/// size, e.g. " none #000000", and later property changes don't alter the cached text.
		/// </summary>
		public string GetDefinition()
		{
			if (m_strDefinition == string.Empty)
			{
				string Size = string.Empty;
				if (m_nSize > 0)
					Size = m_nSize.ToString() + "px";
				m_strDefinition = Size + " " + m_strType + " " + m_strHexaColor;
			}
			return m_strDefinition;
		}

		#endregion
	}
}
