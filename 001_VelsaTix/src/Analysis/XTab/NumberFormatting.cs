/*
 * Holds the display options for a cell number: the digit count, the percent sign, parentheses, and
 * optional replacement text for zero values and for values below a threshold. The options are read
 * from the attributes of an XML element, written back by ToXml under the same attribute names,
 * copied field by field by Clone, and written out by ToJSON. All four paths read or write the same
 * eight fields. No code here applies these options to an actual number.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using System.Linq;
using MelveZo;

namespace Analysis.XTab
{
	[Serializable]
	public class NumberFormatting : MelveZo.IXMLTransformable, MelveZo.ICloneable<INumberFormatting>, INumberFormatting, MelveZo.IJSONTransformable
	{
		#region Member Variables

		int		m_nDigits;
		bool	_mIsPercentageSign;
		bool	_mIsParenthesis;
		bool	m_isEnableZeroReplacement;
		/// <summary>
		/// Starts empty rather than null, so XML and JSON output get a string even when no
		/// replacement text was ever set.
		/// </summary>
		string	m_strReplaceZeroBy = string.Empty;
		bool	m_isEnableSmallReplacement;
		/// <summary>
		/// The threshold and its replacement text matter only when m_isEnableSmallReplacement is
		/// true. ToJSON skips both otherwise, but ToXml always writes them.
		/// </summary>
		double	m_nSmallThreshold;
		string	m_strReplaceSmallBy = string.Empty;
		#endregion

		#region Constructor & Destructor

		public NumberFormatting()
		{}

		public NumberFormatting(XmlNode Node)
		{
			XmlAttributeCollection	atts = Node.Attributes;
			
			// Each call passes the field's current value as its first argument, so the field's
			// type picks which Converter overload runs.
			m_nDigits				= Converter.GetXmlValue(m_nDigits, atts["Digits"]);
			_mIsParenthesis			= Converter.GetXmlValue(_mIsParenthesis, atts["Parent"]);
			_mIsPercentageSign		= Converter.GetXmlValue(_mIsPercentageSign, atts["Percentage"]);
			m_isEnableZeroReplacement = Converter.GetXmlValue(m_isEnableZeroReplacement, atts["Blank0"]);
			m_strReplaceZeroBy		= Converter.GetXmlValue(m_strReplaceZeroBy, atts["Blank"]);
			m_isEnableSmallReplacement = Converter.GetXmlValue(m_isEnableSmallReplacement, atts["BlankSmall"]);
			m_strReplaceSmallBy		= Converter.GetXmlValue(m_strReplaceSmallBy, atts["SmallBy"]);
			// Any exception while reading the threshold is swallowed, so the field keeps its value
			// from before this call (0.0 in this constructor) and the remaining settings still
			// load.
			try
			{
				m_nSmallThreshold		= Converter.GetXmlValue(m_nSmallThreshold, atts["SmallThr"]);
			}
			catch {}
		}
		#endregion
	
		#region Properties

		public int Digits
		{
			get { return m_nDigits; }
			set	{ m_nDigits = value; }
		}

		public bool PercentageSign
		{
			get { return _mIsPercentageSign; }
			set { _mIsPercentageSign	= value; }
		}

		public bool Parenthesis
		{
			get { return _mIsParenthesis; }
			set { _mIsParenthesis		= value; }
		}

		public bool EnableZeroReplacement
		{
			get { return m_isEnableZeroReplacement; }
			set	{ m_isEnableZeroReplacement = value; }
		}

		public string ReplaceZeroBy
		{
			get	{ return m_strReplaceZeroBy; }
			set { m_strReplaceZeroBy = value; }
		}

		public bool EnableSmallReplacement
		{
			get { return m_isEnableSmallReplacement; }
			set	{ m_isEnableSmallReplacement = value; }
		}

		public double SmallThreshold
		{
			get { return m_nSmallThreshold; }
			set	{ m_nSmallThreshold = value; }
		}

		public string ReplaceSmallBy
		{
			get { return m_strReplaceSmallBy; }
			set	{ m_strReplaceSmallBy = value; }
		}
		#endregion

		#region Methods

		public string ToXml()
		{
			// The attribute names here match the ones the XML constructor reads, so output from
			// this method can be parsed back into an equal instance.
			var sb = new StringBuilder(); 

			sb.Append("<CellFormat");
			sb.Append(Converter.GetXmlAttribute("Digits", m_nDigits));
			sb.Append(Converter.GetXmlAttribute("Parent", _mIsParenthesis));
			sb.Append(Converter.GetXmlAttribute("Percentage", _mIsPercentageSign));
			sb.Append(Converter.GetXmlAttribute("Blank0", m_isEnableZeroReplacement));
			sb.Append(Converter.GetXmlAttribute("Blank", m_strReplaceZeroBy));
			sb.Append(Converter.GetXmlAttribute("BlankSmall", m_isEnableSmallReplacement));
			sb.Append(Converter.GetXmlAttribute("SmallBy", m_strReplaceSmallBy));
			sb.Append(Converter.GetXmlAttribute("SmallThr", m_nSmallThreshold));
			sb.Append("/>");

			return sb.ToString();
		}

		public INumberFormatting Clone()
		{
			// Copies every field directly and bypasses the setters. Strings are immutable, so
			// sharing the references does not tie the two copies together.
			var clonedInstance			= new NumberFormatting();
			clonedInstance.m_isEnableSmallReplacement = m_isEnableSmallReplacement;
			clonedInstance.m_isEnableZeroReplacement = m_isEnableZeroReplacement;
			clonedInstance._mIsPercentageSign		= _mIsPercentageSign;
			clonedInstance._mIsParenthesis			= _mIsParenthesis;
			clonedInstance.m_nDigits				= m_nDigits;
			clonedInstance.m_nSmallThreshold		= m_nSmallThreshold;
			clonedInstance.m_strReplaceSmallBy		= m_strReplaceSmallBy;
			clonedInstance.m_strReplaceZeroBy		= m_strReplaceZeroBy;

			return clonedInstance;
		}

		public string ToJSON()
		{
			var writer = new JSONBuilder();
			writer.OpenObject();
			// The digit count is always written. The two flags below are passed false as the
			// comparison value.
			writer.Append("digits", m_nDigits);
			writer.AppendIfDifferent("percentSign", this._mIsPercentageSign, false);
			writer.AppendIfDifferent("parenthesis", this._mIsParenthesis, false);
			// Zero replacement is written as a two-element array, true followed by the text. For
			// example, with the text "-" this gives replaceZeroBy: [true, "-"]. When replacement
			// is disabled, the key is left out entirely.
			if (m_isEnableZeroReplacement) {
				ArrayList list = new ArrayList();
				list.Add(true);
				list.Add(m_strReplaceZeroBy);
				writer.Append("replaceZeroBy", list);
			}
			// Small-value replacement is written as the threshold followed by the text. For
			// example, a threshold of 0.005 and the text "~" give replaceSmallBy: [0.005, "~"].
			if (m_isEnableSmallReplacement) {
				ArrayList list = new ArrayList();
				list.Add(this.m_nSmallThreshold);
				list.Add(this.m_strReplaceSmallBy);
				writer.Append("replaceSmallBy", list);
			}
			writer.CloseObject();
			return writer.ToString();
		}

		#endregion //Methods
		
		#region eXmlMap
		/// <summary>
		/// These constants spell the same attribute names that the constructor and ToXml write out
		/// as literals, so a rename in one place must also be made in the others.
		/// </summary>
		private sealed class eXmlMap
		{
			public const string NUMBER_FORMATTINGS							= "Formats";
			public const string NUMBER_FORMATTINGS_NUMBER_ALIGN				= "NumberAlign";
			
			public const string NUMBER_FORMATTING							= "CellFormat";
			public const string NUMBER_FORMATTING_CODE						= "Code";
			public const string NUMBER_FORMATTING_DIGITS					= "Digits";
			public const string NUMBER_FORMATTING_PARENTHESIS				= "Parent";
			public const string NUMBER_FORMATTING_PERCENTAGE				= "Percentage";
			public const string NUMBER_FORMATTING_ENABLE_ZERO_REPLACEMENT	= "Blank0";
			public const string NUMBER_FORMATTING_REPLACE_ZERO_BY			= "Blank";
			public const string NUMBER_FORMATTING_ENABLE_SMALL_REPLACEMENT	= "BlankSmall";
			public const string NUMBER_FORMATTING_REPLACE_SMALL_BY			= "SmallBy";
			public const string NUMBER_FORMATTING_REPLACE_SMALL_THRESHOLD	= "SmallThr";		
		}
		#endregion
	}
}
