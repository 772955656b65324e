/*
 * Holds one CSS rule body as a table of uppercase property names and raw string values, and turns
 * the recognised ones into a font and border description. Parse fills the table from a
 * "name:value;" string and then always calls InitProperties. InitProperties reads the table
 * through Contains and the string indexer and writes onto the IFont and CSSBorders objects.
 * Properties is protected so CSSSelectorsAgregator can add entries and rerun InitProperties.
 * Settings from earlier Parse calls stay on the font unless a later table value overwrites them.
 */
using System;
using System.Web.UI.WebControls;
using VelsaTix.Core;
using HashList = MelveZo.HashList;
using MathUsefull = MelveZo.MathUsefull;

namespace VelsaTix.Layout
{
	[Serializable()]
	public class CSSSelector : ICSSSelector
	{
		#region Constructor
		public CSSSelector()
		{
		}
		/// <summary>
		/// Field initializers run before this body, so Properties, the font and the borders already
		/// exist when Parse runs here.
		/// </summary>
		public CSSSelector(string Name,string Definition)
		{
			m_strName = Name;
			m_strDefinition = Definition;
			Parse(m_strDefinition);
		}
		#endregion
		#region Members
		private string m_strName = string.Empty;
		private string m_strDefinition = string.Empty;
		/// <summary>
		/// A collection of CSS properties
		/// </summary>
		protected HashList Properties = new HashList();
		private IFont m_Font = new CSSFont();
		private CSSBorders m_Borders = new CSSBorders();
		#endregion
		#region Protected Methods
		/// <summary>
		/// Each property is applied only when present; a missing one leaves the current font or
		/// border value untouched.
		/// </summary>
		protected void InitProperties()
		{
			if(Contains(CSSEnum.FONT_FAMILY))
			{
				m_Font.FontName=this[CSSEnum.FONT_FAMILY];
			}

			if(Contains(CSSEnum.FONT_WEIGHT))
			{
				// Bold, italic and underline are set from whether the value is non-empty, not from
				// which keyword it holds.
				m_Font.IsBold = this[CSSEnum.FONT_WEIGHT] != string.Empty;
			}
			
			if(Contains(CSSEnum.FONT_STYLE))
			{
				m_Font.IsItalic = this[CSSEnum.FONT_STYLE] != string.Empty;
			}

			if(Contains(CSSEnum.FONT_SIZE))
			{
				// Units are stripped before the number check, so "12px" and "12pt" both become
				// "12". If the check fails or the conversion throws, Size keeps its previous
				// value.
				string tmpSize = this[CSSEnum.FONT_SIZE].Replace("px",string.Empty);
				tmpSize = tmpSize.Replace("pt",string.Empty);
				if(MathUsefull.IsNumber(tmpSize))
				{
					try
					{
						m_Font.Size  = Converter.ToInt(tmpSize);
					}
					catch
					{}
				}
			}

			if(Contains(CSSEnum.FONT_DECORATION))
			{
				m_Font.IsUnderline = this[CSSEnum.FONT_DECORATION] != string.Empty;
			}
			if(Contains(CSSEnum.FONT_COLOR))
			{
				if(this[CSSEnum.FONT_COLOR] != string.Empty)
				{
					m_Font.HexaForeColor = this[CSSEnum.FONT_COLOR];
				}
			}
			
			if(Contains(CSSEnum.BACKGROUND))
			{
				if(this[CSSEnum.BACKGROUND] != string.Empty)
				{
					m_Font.HexaBackColor = this[CSSEnum.BACKGROUND];
				}
			}

			if(Contains(CSSEnum.VERTICAL_ALIGN))
			{
				// Values are compared exactly against the lowercase keywords; any other value
				// leaves the alignment as it was.
				switch(this[CSSEnum.VERTICAL_ALIGN])
				{
					case CSSEnum.VERTICAL_ALIGN_BOTTOM:
						m_Font.VerticalAlign = (int)VerticalAlign.Bottom;
						break;
					case CSSEnum.VERTICAL_ALIGN_TOP:
						m_Font.VerticalAlign = (int)VerticalAlign.Top;
						break;
					case CSSEnum.VERTICAL_ALIGN_CENTER:
					case CSSEnum.VERTICAL_ALIGN_MIDDLE:
						m_Font.VerticalAlign = (int)VerticalAlign.Middle;
						break;
				}
			}

			if(Contains(CSSEnum.HORIZONTAL_ALIGN))
			{
				switch(this[CSSEnum.HORIZONTAL_ALIGN])
				{
					case CSSEnum.HORIZONTAL_ALIGN_LEFT:
						m_Font.Align = (int)HorizontalAlign.Left;
						break;
					case CSSEnum.HORIZONTAL_ALIGN_CENTER:
						m_Font.Align = (int)HorizontalAlign.Center;
						break;
					case CSSEnum.HORIZONTAL_ALIGN_RIGHT:
						m_Font.Align = (int)HorizontalAlign.Right;
						break;
				}
			}
			
			// The shorthand is applied before the side entries because it replaces the whole
			// Borders object. The side entries then override single sides of that new object.
			if(Contains(CSSEnum.BORDER))
			{
				if(this[CSSEnum.BORDER] != string.Empty)
				{
					Borders = new CSSBorders(this[CSSEnum.BORDER]);
				}
			}
			if(Contains(CSSEnum.BORDER_LEFT))
			{
				if(this[CSSEnum.BORDER_LEFT] != string.Empty)
				{
					Borders.Left = new CSSBorder(this[CSSEnum.BORDER_LEFT]);
				}
			}
			if(Contains(CSSEnum.BORDER_RIGHT))
			{
				if(this[CSSEnum.BORDER_RIGHT] != string.Empty)
				{
					Borders.Right = new CSSBorder(this[CSSEnum.BORDER_RIGHT]);
				}
			}
			if(Contains(CSSEnum.BORDER_TOP))
			{
				if(this[CSSEnum.BORDER_TOP] != string.Empty)
				{
					Borders.Top = new CSSBorder(this[CSSEnum.BORDER_TOP]);
				}
			}
			if(Contains(CSSEnum.BORDER_BOTTOM))
			{
				if(this[CSSEnum.BORDER_BOTTOM] != string.Empty)
				{
					Borders.Bottom = new CSSBorder(this[CSSEnum.BORDER_BOTTOM]);
				}
			}
		}
		#endregion
		#region Public Methods
		/// <summary>
		/// Parse CSS definition
		/// </summary>
		public void Parse(string Definition)
		{
			// Example: "color:#FF0000;font-size:12px;" yields COLOR = "#FF0000" and FONT-SIZE =
			// "12px", and the trailing empty entry is skipped. Names are uppercased, but neither
			// names nor values are trimmed.
			string[] arrayDefinitionLines = Definition.Split(new char[]{';'});
			for(int i=0; i<arrayDefinitionLines.Length; i++)
			{
				if(arrayDefinitionLines[i] == string.Empty)
				{
					continue;
				}
				string[] arrayPropertyNameValue = arrayDefinitionLines[i].Split(new char[] {':'});
				// An entry with no colon or with more than one, such as a value holding a URL with
				// a scheme, is dropped whole.
				if(arrayPropertyNameValue.Length != 2)
				{
					continue;
				}
				if(arrayPropertyNameValue[0] == string.Empty)
				{
					continue;
				}
				string strName = arrayPropertyNameValue[0].ToUpper();
				if(this.Properties.ContainsKey(strName))
				{
					this.Properties[strName] = arrayPropertyNameValue[1];
				}
				else
				{
					this.Properties.Add(strName,arrayPropertyNameValue[1]);
				}
			}
			// Runs after the whole definition is stored, so the derived font and borders see every
			// property.
			InitProperties();
		}
		/// <summary>
		/// Get the name of the n-th property
		/// </summary>
		/// <param name="Index">The index of the property to get</param>
		/// <returns>The name of the n-th property</returns>
		public string GetPropertyName(int Index)
		{
			return this.Properties.GetKey(Index);
		}
		#endregion
		#region ICSSSelector Members
		public string Name
		{
			get
			{
				return m_strName;
			}
			set
			{
				m_strName = value;
			}
		}
		public IFont Font
		{
			get
			{
				return m_Font;
			}
			set
			{
				m_Font = value;
			}
		}
		public CSSBorders Borders
		{
			get
			{
				return m_Borders;
			}
			set
			{
				m_Borders = value;
			}
		}
		/// <summary>
		/// Get the value of the n-th property
		/// </summary>
		/// <param name="Index">Index of the n-th property to get</param>
		/// <returns>Value of the n-th property</returns>
		public string this[int Index]
		{
			get
			{
				return this.Properties[Index].ToString();
			}
			set
			{
				this.Properties[Index] = value;
			}
		}
		/// <summary>
		/// Get the value of a property
		/// </summary>
		/// <param name="PropertyName">Property Name</param>
		/// <returns>Value of the property if it exists, empty string if not</returns>
		public string this[string PropertyName]
		{
			get
			{
				string strName = PropertyName.ToUpper();
				if(!this.Properties.ContainsKey(strName))
				{
					// Returning an empty string for a missing name lets InitProperties test values
					// with a plain comparison instead of a null check.
					return string.Empty;
				}
				return this.Properties[strName].ToString();
			}
			set
			{
				string strName = PropertyName.ToUpper();
				if(this.Properties.ContainsKey(strName))
				{
					this.Properties[strName] = value;
				}
				else
				{
					this.Properties.Add(strName,value);
				}
			}
		}
		/// <summary>
		/// Tell if a specific property is defined
		/// </summary>
		/// <param name="PropertyName">Property Name</param>
		/// <returns>True if the property exists, false otherwise</returns>
		public bool Contains(string PropertyName)
		{
			return this.Properties.ContainsKey(PropertyName.ToUpper());
		}
		/// <summary>
		/// Get the number of properties
		/// </summary>
		public int Count
		{
			get
			{
				return this.Properties.Count;
			}
		}

		/// <summary>
		/// Returns the text passed to the constructor; later Parse calls or indexer writes do not
		/// change it.
		/// </summary>
		public string GetInitialDefinition()
		{
			return m_strDefinition;
		}
		#endregion
	}
}
