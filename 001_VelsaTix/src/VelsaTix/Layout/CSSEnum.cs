/*
 * Holds the string keys used to read CSS properties and the keyword values compared against them.
 * Property keys are uppercase because CSSSelector uppercases every property name before storing or
 * looking it up, while value keywords stay lowercase and are matched exactly.
 */
namespace VelsaTix.Layout
{
	public abstract class CSSEnum
	{
		#region Font
		public const string FONT_WEIGHT="FONT-WEIGHT";
		public const string FONT_STYLE="FONT-STYLE";
		public const string FONT_SIZE="FONT-SIZE";
		public const string FONT_FAMILY="FONT-FAMILY";
		/// <summary>
		/// The font decoration key reads the text-decoration property, and the horizontal alignment
		/// key below reads text-align.
		/// </summary>
		public const string FONT_DECORATION="TEXT-DECORATION";
		public const string FONT_COLOR = "COLOR";
		#endregion

		#region Vertical Align
		public const string VERTICAL_ALIGN="VERTICAL-ALIGN";
		public const string VERTICAL_ALIGN_TOP="top";
		public const string VERTICAL_ALIGN_BOTTOM="bottom";
		/// <summary>
		/// CSSSelector maps both this value and middle to the same vertical alignment.
		/// </summary>
		public const string VERTICAL_ALIGN_CENTER="center";
		public const string VERTICAL_ALIGN_MIDDLE="middle";
		#endregion
		
		#region Horizontal Align
		public const string HORIZONTAL_ALIGN="TEXT-ALIGN";
		public const string HORIZONTAL_ALIGN_LEFT="left";
		public const string HORIZONTAL_ALIGN_CENTER="center";
		public const string HORIZONTAL_ALIGN_RIGHT="right";
		#endregion

		#region BackColor
		public const string BACKGROUND="BACKGROUND";
		#endregion

		#region border
		public const string BORDER = "BORDER";
		public const string BORDER_BOTTOM="BORDER-BOTTOM";
		public const string BORDER_RIGHT="BORDER-RIGHT";
		public const string BORDER_TOP="BORDER-TOP";
		public const string BORDER_LEFT="BORDER-LEFT";
		public const string BORDER_NONE = "none";
		public const string BORDER_SOLID = "solid";
		public const string BORDER_DOTTED = "dotted";
		#endregion
	}
}
