/*
 * Holds number display settings: a digit count, percent-sign and parenthesis flags, and two
 * optional replacement rules, one for zero and one for small values with a threshold. The same
 * eight settings are read from a CellFormat XML element, written back to one by ToXml, copied by
 * Clone and emitted as JSON by ToJSON, so adding a setting means changing all four paths.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.Survey;
using ICSharpCode.SharpZipLib.Zip;
using Converter = MelveZo.Converter;

namespace VelsaTix.Survey.UserData
{
	[Serializable]
	public class NumberFormatting : INumberFormatting
	{
		#region Structures

		/// <summary>
		/// XML names written by ToXml. The XmlNode constructor reads the same names as string
		/// literals, so a rename must be made in both places.
		/// </summary>
		private static class eXmlMap
		{
			public const string NumberFormatting						= "CellFormat";

			public const string NumberFormattingDigits					= "Digits";
			public const string NumberFormattingParenthesis				= "Parent";
			public const string NumberFormattingPercentage				= "Percentage";
			public const string NumberFormattingEnableZeroReplacement	= "Blank0";
			public const string NumberFormattingReplaceZeroBy			= "Blank";
			public const string NumberFormattingEnableSmallReplacement	= "BlankSmall";
			public const string NumberFormattingReplaceSmallBy			= "SmallBy";
			public const string NumberFormattingReplaceSmallThreshold	= "SmallThr";
		}

		#endregion

		#region Properties

		public int Digits { get; set; }
		public bool PercentageSign { get; set; }
		public bool Parenthesis { get; set; }
		public bool EnableZeroReplacement { get; set; }
		public string ReplaceZeroBy { get; set; }
		public bool EnableSmallReplacement { get; set; }
		public double SmallThreshold { get; set; }
		public string ReplaceSmallBy { get; set; }

		#endregion

		#region Constructor

		/// <summary>
		/// Starts with every option off, zero digits, a zero threshold and empty replacement
		/// strings.
		/// </summary>
		public NumberFormatting()
		{
			ReplaceSmallBy			= string.Empty;
			SmallThreshold			= 0;
			EnableSmallReplacement	= false;
			ReplaceZeroBy			= string.Empty;
			EnableZeroReplacement	= false;
			Parenthesis				= false;
			PercentageSign			= false;
			Digits					= 0;
		}

		/// <summary>
		/// Reads the CellFormat attributes. The attribute indexer returns null for an absent name,
		/// and that value is passed to Converter.GetXmlValue together with the property's current
		/// value. This constructor does not chain to the parameterless one, so those current values
		/// are the type defaults, including null for the two strings.
		/// </summary>
		public NumberFormatting(XmlNode node)
		{
			SmallThreshold					= 0;
			XmlAttributeCollection atts		= node.Attributes;

			Digits							=  Converter.GetXmlValue(Digits, atts["Digits"]);
			Parenthesis						=  Converter.GetXmlValue(Parenthesis, atts["Parent"]);
			PercentageSign					=  Converter.GetXmlValue(PercentageSign, atts["Percentage"]);
			EnableZeroReplacement			=  Converter.GetXmlValue(EnableZeroReplacement, atts["Blank0"]);
			ReplaceZeroBy					=  Converter.GetXmlValue(ReplaceZeroBy, atts["Blank"]);
			EnableSmallReplacement			=  Converter.GetXmlValue(EnableSmallReplacement, atts["BlankSmall"]);
			ReplaceSmallBy					=  Converter.GetXmlValue(ReplaceSmallBy, atts["SmallBy"]);
			// Any exception while reading the threshold is swallowed, which leaves SmallThreshold
			// at the 0 assigned above.
			try
			{
				SmallThreshold = Converter.GetXmlValue(SmallThreshold, atts["SmallThr"]);
			}
			catch
			{
				// Don't care of that because this properties can be null if not initialized.
			}
		}
		#endregion

		#region IXmlTransformable

		/// <summary>
		/// Writes a single self-closing CellFormat element holding all eight settings, whatever
		/// their values.
		/// </summary>
		public string ToXml()
		{
			StringBuilder mySb = new StringBuilder();

			mySb.Append("<"); mySb.Append(eXmlMap.NumberFormatting);
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingDigits,				Digits));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingParenthesis,			Parenthesis));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingPercentage,			PercentageSign));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingEnableZeroReplacement,EnableZeroReplacement));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingReplaceZeroBy,		ReplaceZeroBy));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingEnableSmallReplacement,EnableSmallReplacement));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingReplaceSmallBy,		ReplaceSmallBy));
			mySb.Append(Converter.GetXmlAttribute(eXmlMap.NumberFormattingReplaceSmallThreshold,SmallThreshold));
			mySb.Append("/>");

			return mySb.ToString();
		}
		#endregion

		#region ICloneable
		/// <summary>
		/// Copies the eight settings into a new instance. A setting added to the class must also be
		/// added here, or clones will drop it.
		/// </summary>
		public INumberFormatting Clone()
		{
			NumberFormatting Clone = new NumberFormatting
			{
				EnableSmallReplacement	= this.EnableSmallReplacement,
				EnableZeroReplacement	= this.EnableZeroReplacement,
				PercentageSign			= this.PercentageSign,
				Parenthesis				= this.Parenthesis,
				Digits					= this.Digits,
				SmallThreshold			= this.SmallThreshold,
				ReplaceSmallBy			= this.ReplaceSmallBy,
				ReplaceZeroBy			= this.ReplaceZeroBy
			};

			return Clone;
		}
		#endregion

        #region IJSONTransformable Members
        /// <summary>
        /// digits is always present, converted to double, while percentSign and parenthesis go
        /// through AppendIfDifferent with false as the comparison value. Each replacement rule is
        /// written only when enabled, as a two-item list: true and ReplaceZeroBy for zero, or
        /// SmallThreshold and ReplaceSmallBy for small values. For example, a 0.5 threshold
        /// replaced by "-" gives replaceSmallBy from the list 0.5, "-".
        /// </summary>
        public string ToJSON()
        {
            JSONBuilder oJSON = new JSONBuilder();
            oJSON.OpenObject();
            oJSON.Append("digits", (double)Digits);
            oJSON.AppendIfDifferent("percentSign", PercentageSign, false);
            oJSON.AppendIfDifferent("parenthesis", Parenthesis, false);
            if (EnableZeroReplacement)
            {
                ArrayList oArr = new ArrayList();
                oArr.Add(true);
                oArr.Add(this.ReplaceZeroBy);
                oJSON.Append("replaceZeroBy", oArr);
            }
            if (EnableSmallReplacement)
            {
                ArrayList oArr = new ArrayList();
                oArr.Add(this.SmallThreshold);
                oArr.Add(this.ReplaceSmallBy);
                oJSON.Append("replaceSmallBy", oArr);
            }
            oJSON.CloseObject();

            return oJSON.ToString();
        }
        #endregion
    }
}
