/*
 * Holds CSS property names and value keywords as string constants, grouped into font, text
 * alignment, background and border sets. Property names are upper case, and value keywords such as
 * "top" or "solid" are lower case. The indented constants under VERTICAL_ALIGN and
 * HORIZONTAL_ALIGN are values for those two properties.
 */
namespace EvnoTec
{
	/// <summary>
	/// Abstract and made only of constants, so it is never instantiated and its members are read
	/// through the class name.
	/// </summary>
	public abstract class CSSEnum
	{
		//==========================================
		// FONT STYLE
		//==========================================
		public const string FONT_WEIGHT		= "FONT-WEIGHT";
		public const string FONT_STYLE		= "FONT-STYLE";
		public const string FONT_SIZE		= "FONT-SIZE";
		public const string FONT_FAMILY		= "FONT-FAMILY";
		/// <summary>
		/// Despite the FONT_ prefix, this maps to the TEXT-DECORATION property.
		/// </summary>
		public const string FONT_DECORATION = "TEXT-DECORATION";
		public const string FONT_COLOR		= "COLOR";

		//==========================================
		// TEXT STYLE
		//==========================================
		public const string VERTICAL_ALIGN			= "VERTICAL-ALIGN";
			public const string VERTICAL_ALIGN_TOP		= "top";
			public const string VERTICAL_ALIGN_BOTTOM	= "bottom";
			/// <summary>
			/// Both VERTICAL_ALIGN_CENTER and HORIZONTAL_ALIGN_CENTER hold "center", so a value
			/// alone does not tell which property it belongs to.
			/// </summary>
			public const string VERTICAL_ALIGN_CENTER	= "center";
			public const string VERTICAL_ALIGN_MIDDLE	= "middle";

		public const string HORIZONTAL_ALIGN		= "TEXT-ALIGN";
			public const string HORIZONTAL_ALIGN_LEFT	= "left";
			public const string HORIZONTAL_ALIGN_CENTER = "center";
			public const string HORIZONTAL_ALIGN_RIGHT	= "right";
		public const string BACKGROUND				= "BACKGROUND";

		//==========================================
		// BORDER
		//==========================================
		public const string BORDER					= "BORDER";
		public const string BORDER_BOTTOM			= "BORDER-BOTTOM";
		public const string BORDER_RIGHT			= "BORDER-RIGHT";
		public const string BORDER_TOP				= "BORDER-TOP";
		public const string BORDER_LEFT				= "BORDER-LEFT";

		// border style values
		public const string BORDER_NONE				= "none";
		public const string BORDER_SOLID			= "solid";
		public const string BORDER_DOTTED			= "dotted";
	}
}
