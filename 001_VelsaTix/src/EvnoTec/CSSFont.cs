/*
 * Plain style holder for font name, weight, slant, underline, size, colors and alignment, filled
 * in by selector parsing.
 */
using System;
using MelveZo;

namespace EvnoTec
{
	[Serializable()]
	public class CSSFont : IFont
	{
        /// <summary>
        /// Align and VerticalAlign store these values as ints; the two Center members differ, 1
        /// horizontally and 0 vertically, so cast with the matching enum.
        /// </summary>
        public enum eHorizontalAlign { Left = 0, Center = 1, Right = 2 }
        public enum eVerticalAlign { Center = 0, Top = 1, Bottom = 2 }

        bool m_isItalic = false, m_isBold = false, m_isUnderline = false;
        /// <summary>
        /// Stays 0 unless a FONT-SIZE value is converted.
        /// </summary>
        int m_nSize = 0;
        string m_strFontName = string.Empty;
        /// <summary>
        /// Defaults are black text on white, kept unless a style supplies COLOR or BACKGROUND.
        /// </summary>
        string m_strHexaForeColor = "#000000";
        string m_strHexaBackColor = "#ffffff";
        /// <summary>
        /// Both default to 0, which is Left horizontally and Center vertically.
        /// </summary>
        int m_nAlign = 0, m_nVAlign = 0;

        #region Public Property

        public string FontName
        {
            get { return m_strFontName; }
            set { m_strFontName = value; }
        }

        public bool isItalic
        {
            get { return m_isItalic; }
            set { m_isItalic = value; }
        }

        public bool isBold
        {
            get { return m_isBold; }
            set { m_isBold = value; }
        }

        public bool isUnderline
        {
            get { return m_isUnderline; }
            set { m_isUnderline = value; }
        }

		public int Size
		{
			get { return m_nSize; }
			set { m_nSize = value; }
		}


        public string HexaForeColor
        {
            get { return m_strHexaForeColor; }
            set { m_strHexaForeColor = value; }
        }

        public string HexaBackColor
        {
            get { return m_strHexaBackColor; }
            set { m_strHexaBackColor = value; }
        }
        public int Align
        {
            get { return m_nAlign; }
            set { m_nAlign = value; }
        }
        public int VerticalAlign
        {
            get { return m_nVAlign; }
            set { m_nVAlign = value; }
        }
        #endregion
    }
}
