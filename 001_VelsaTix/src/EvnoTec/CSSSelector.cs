/*
 * Holds one selector's declarations as an upper-cased name-to-value map and derives a font and a
 * set of borders from them. Parse fills the map and then calls InitProperties, which copies only
 * the properties present onto the font and borders, so anything not mentioned keeps its earlier or
 * default setting. The string indexer reads and writes the raw map; writing through it does not
 * refresh the font or borders.
 */
using System;
using MelveZo;

namespace EvnoTec
{
	[Serializable()]
	public class CSSSelector : ICSSSelector
	{
		private string m_strName = string.Empty;
		private string m_strDefinition = string.Empty;
		protected HashList Properties = new HashList();
		private IFont m_Font = new CSSFont();
		private CSSBorders m_Borders = new CSSBorders();

		public CSSSelector(){}
		
		public CSSSelector(string Name, string Definition)
		{
			m_strName = Name;
			m_strDefinition = Definition;
			Parse(m_strDefinition);
		}

		/// <summary>
		/// Values are compared exactly as stored, so alignment keywords must be lower case to
		/// match.
		/// </summary>
		protected void InitProperties()
		{
			if (Contains("FONT-FAMILY"))
				m_Font.FontName = this["FONT-FAMILY"];
			// Any non-empty value sets the flag, so the keyword itself is not examined; the same
			// holds for FONT-STYLE and TEXT-DECORATION.
			if (Contains("FONT-WEIGHT"))
				m_Font.isBold = (this["FONT-WEIGHT"] != string.Empty);
			if (Contains("FONT-STYLE"))
				m_Font.isItalic = (this["FONT-STYLE"] != string.Empty);
			if (Contains("FONT-SIZE"))
			{
				// E.g. "12pt" becomes 12; a value that fails the number check or the conversion
				// leaves Size unchanged.
				string BuId = this["FONT-SIZE"].Replace("px", string.Empty);
				BuId = BuId.Replace("pt", string.Empty);
				if (MathUsefull.IsNumber(BuId))
				{
					try
					{
						m_Font.Size = MelveZo.Converter.ToInt(BuId);
					}
					catch{}
				}
			}
			if (Contains("TEXT-DECORATION"))
				m_Font.isUnderline = (this["TEXT-DECORATION"] != string.Empty);
			// Colors are copied as written, without conversion to hex.
			if (Contains("COLOR") && this["COLOR"] != string.Empty)
				m_Font.HexaForeColor = this["COLOR"];
			if (Contains("BACKGROUND") && this["BACKGROUND"] != string.Empty)
				m_Font.HexaBackColor = this["BACKGROUND"];
			if (Contains("VERTICAL-ALIGN"))
			{
				switch(this["VERTICAL-ALIGN"])
				{
					case "bottom": m_Font.VerticalAlign = (int) CSSFont.eVerticalAlign.Bottom; break;
					case "top": m_Font.VerticalAlign = (int) CSSFont.eVerticalAlign.Top; break;
					case "center":
					case "middle": m_Font.VerticalAlign = (int) CSSFont.eVerticalAlign.Center; break;
				}
			}
			if (Contains("TEXT-ALIGN"))
			{
				switch(this["TEXT-ALIGN"])
				{
					case "left": m_Font.Align = (int) CSSFont.eHorizontalAlign.Left; break;
					case "center": m_Font.Align = (int) CSSFont.eHorizontalAlign.Center; break;
					case "right": m_Font.Align = (int) CSSFont.eHorizontalAlign.Right; break;
				}
			}

			// The shorthand runs first and replaces all four sides; the per-side properties then
			// override single sides, so reversing the order would lose them.
			if (Contains("BORDER") && this["BORDER"] != string.Empty)
				Borders = new CSSBorders(this["BORDER"]);
			if (Contains("BORDER-LEFT") && this["BORDER-LEFT"] != string.Empty)
				Borders.Left = new CSSBorder(this["BORDER-LEFT"]);
			if (Contains("BORDER-RIGHT") && this["BORDER-RIGHT"] != string.Empty)
				Borders.Right = new CSSBorder(this["BORDER-RIGHT"]);			
			if (Contains("BORDER-TOP") && this["BORDER-TOP"] != string.Empty)
				Borders.Top = new CSSBorder(this["BORDER-TOP"]);
			if (Contains("BORDER-BOTTOM") && this["BORDER-BOTTOM"] != string.Empty)
				Borders.Bottom = new CSSBorder(this["BORDER-BOTTOM"]);
		}

		public void Parse(string Definition)
		{
			// Declarations split on ';' and then ':'; one with no colon or more than one, such as
			// a URL value, is skipped, and a repeated name keeps the last value.
			string[] arrStyles = Definition.Split(';');
			
			for (int i = 0; i < arrStyles.Length; i++)
			{
				if (arrStyles[i] == string.Empty)
					continue;

				string[] arrStyle = arrStyles[i].Split(':');
				if (arrStyle.Length == 2)
				{
					if (arrStyle[0] == string.Empty)
						continue;

					string Name = arrStyle[0].ToUpper();
					if (Properties.ContainsKey(Name))
						Properties[Name] = arrStyle[1];
					else
						Properties.Add(Name, arrStyle[1]);
				}
			}

			InitProperties();
		}

		public string GetPropertyName(int Index)
		{
			return Properties.GetKey(Index);
		}



		#region Public Property

		public string Name
		{
			get{ return m_strName; }
			set{ m_strName = value; }
		}
		public IFont Font
		{
			get{ return m_Font; }
			set{ m_Font = value; }
		}

		public CSSBorders Borders
		{
			get{ return m_Borders; }
			set{ m_Borders = value; }
		}

		public string this[int Index]
		{
			get{ return Properties[Index].ToString(); }
            set { Properties[Index] = value; }
		}

		/// <summary>
		/// Missing properties read as an empty string, which is why InitProperties checks both
		/// Contains and emptiness.
		/// </summary>
		public string this[string PropertyName]
		{
			get 
			{
				string PropName = PropertyName.ToUpper();
				if (Properties.ContainsKey(PropName))
					return Properties[PropName].ToString();
				return string.Empty; 
			}
			set
			{
				string PropName = PropertyName.ToUpper();
				if (Properties.ContainsKey(PropName))
					Properties[PropName] = value;
				else
					Properties.Add(PropName, value);
			}
		}

		public bool Contains(string PropertyName)
		{
			return Properties.ContainsKey(PropertyName.ToUpper());
		}

		public int Count 
		{
			get{ return Properties.Count; }
		}

		public string GetInitialDefinition()
		{
			return m_strDefinition;
		}

		#endregion
	}
}
