/*
 * Holds cell styling for layout output: CSSFont turns font and colour settings into an inline CSS
 * string, CSSBorder reads and writes a single shorthand border definition such as "1px solid
 * black", and CSSBorders keeps four per-side CSSBorder objects that start as copies of its own
 * parsed values. The defaults in the constructors ("#ffffff" back colour, "#000000" fore colour,
 * size 0, type "none") are the same values that ToCSSStyle and GetDefinition treat as "nothing to
 * write".
 */
using System;
using VelsaTix.Core;
using MathUsefull = MelveZo.MathUsefull;

namespace VelsaTix.Layout
{
    [Serializable]
    public class CSSFont : IFont
    {
        #region enums
        public enum eHorizontalAlign
        {
            Left,
            Center,
            Right
        }

        public enum eVerticalAlign
        {
            Center,
            Top,
            Bottom
        }
        #endregion enums

        #region constructors
        public CSSFont()
        {
            // The integer alignment fields follow the two enums above: 0 is the enums' first
            // member and is never written to CSS.
            VerticalAlign = 0;
            Align = 0;
            HexaBackColor = "#ffffff";
            HexaForeColor = "#000000";
            Size = 0;
            IsUnderline = false;
            IsBold = false;
            IsItalic = false;
            FontName = string.Empty;
        }
        #endregion constructors

        #region IFont Members
        public string FontName
        {
            get;
            set;
        }

        public bool IsItalic
        {
            get;
            set;
        }

        public bool IsBold
        {
            get;
            set;
        }

        public bool IsUnderline
        {
            get;
            set;
        }

        public int Size
        {
            get;
            set;
        }

        public string HexaForeColor
        {
            get;
            set;
        }

        public string HexaBackColor
        {
            get;
            set;
        }

        public int Align
        {
            get;
            set;
        }

        public int VerticalAlign
        {
            get;
            set;
        }

        /// <summary>
        /// Properties matching the constructor defaults are skipped, so a default font returns an
        /// empty string. Without complete, only weight, style, decoration and colours are written.
        /// Example: IsBold, HexaForeColor "#ff0000", Align 2, Size 12, complete true gives
        /// "font-weight:bold;color:#ff0000;text-align:right;font-size:12px;".
        /// </summary>
        public string ToCSSStyle(bool complete = false)
        {
            string cssStyle = "";
            if (IsBold)
            {
                cssStyle += "font-weight:bold;";
            }
            if (IsItalic)
            {
                cssStyle += "font-style:italic;";
            }
            if (IsUnderline)
            {
                cssStyle += "text-decoration:underline;";
            }
            if (HexaBackColor != "#ffffff")
            {
                cssStyle += string.Format("background:{0};", HexaBackColor);
            }
            if (HexaForeColor != "#000000")
            {
                cssStyle += string.Format("color:{0};", HexaForeColor);
            }

            if(complete)
            {
                //Enhancement in v4.1 export in HTML
                if (VerticalAlign != 0)
                {
                    // Any nonzero value other than 1 is written as bottom, matching eVerticalAlign
                    // where Top is 1 and Bottom is 2.
                    cssStyle += string.Format("vertical-align:{0};", VerticalAlign == 1 ? "top" : "bottom");
                }
                if (Align != 0)
                {
                    // Any nonzero value other than 1 is written as right, matching
                    // eHorizontalAlign where Center is 1 and Right is 2.
                    cssStyle += string.Format("text-align:{0};", Align == 1 ? "center" : "right");
                }
                if (Size != 0)
                {
                    cssStyle += string.Format("font-size:{0}px;", Size);
                }
                if (FontName != string.Empty)
                {
                    cssStyle += string.Format("font-family:{0};", FontName);
                }
            }
            return cssStyle;
        }
        #endregion
    }

    [Serializable]
    public class CSSBorders : CSSBorder, ICSSBorders
    {
        #region enums
        public enum ePosition
        {
            Left,
            Right,
            Top,
            Bottom
        }
        #endregion enums

        #region Declarations
        /// <summary>
        /// Indexed by ePosition cast to int: Left 0, Right 1, Top 2, Bottom 3.
        /// </summary>
        private System.Collections.ArrayList m_arrBorders = new System.Collections.ArrayList(4);
        #endregion Declarations

        #region constructors
        public CSSBorders() {
            InitCollection();
        }
        public CSSBorders(string Definition) {
            // Parse runs before InitCollection so that the four side borders copy the parsed type,
            // size and colour rather than the defaults.
            this.Parse(Definition);
            InitCollection();
        }
        #endregion constructors

        #region Protected Methods
        /// <summary>
        /// Each side gets its own CSSBorder holding copies of the current values, so later changes
        /// to this object's Type, Size or HexaColor do not reach the sides.
        /// </summary>
        private void InitCollection() {
            m_arrBorders.Clear();
            for (int bdNb = 0; bdNb < 4; bdNb++) {
                ICSSBorder aBorder = new CSSBorder();
                aBorder.Type = this.Type;
                aBorder.Size = this.Size;
                aBorder.HexaColor = this.HexaColor;
                m_arrBorders.Add(aBorder);
            }
        }
        #endregion Protected Methods
        
        #region Public Methods
        public ICSSBorder this[ePosition Position] {
            get { return (ICSSBorder)m_arrBorders[(int)Position]; }
            // Replaces the stored side object; the other sides are unaffected.
            set { m_arrBorders[(int)Position] = value; }
        }
        #endregion Public Methods
        
        #region ICSSBorders members

        public ICSSBorder Left {
            get { return this[ePosition.Left]; }
            set { this[ePosition.Left] = value; }
        }

        public ICSSBorder Right {
            get { return this[ePosition.Right]; }
            set { this[ePosition.Right] = value; }
        }

        public ICSSBorder Top {
            get { return this[ePosition.Top]; }
            set { this[ePosition.Top] = value; }
        }

        public ICSSBorder Bottom {
            get { return this[ePosition.Bottom]; }
            set { this[ePosition.Bottom] = value; }
        }

        #endregion
    }

    [Serializable]
    public class CSSBorder : ICSSBorder
    {
        #region Declarations
        private string m_strDefinition = string.Empty;
        private string m_strType = "none";
        private string m_strHexaColor = "#000000";
        private int m_nSize = 0;
        #endregion Declarations
        #region constructors
        public CSSBorder() {
        }
        public CSSBorder(string Definition) {
            this.Parse(Definition);
        }
        #endregion constructors

        #region Protected Methods
        /// <summary>
        /// An empty definition keeps the defaults and stores nothing. The stored text keeps its
        /// original case while tokens are compared lower-cased. Tokens are split on single spaces,
        /// in any order: "none", "solid" or "dotted" set the type, a number with an optional "px"
        /// sets the size, and any other non-empty token is passed to HexaColor.FromNamedColor.
        /// Example: "2px Dotted Red" gives size 2, type "dotted" and the colour looked up for
        /// "red".
        /// </summary>
        protected void Parse(string Definition) {
            if (Definition == string.Empty) return;
            m_strDefinition = Definition;
            string[] attributes = Definition.ToLower().Split(' ');
            for (int attNb = 0; attNb< attributes.Length; attNb++) {
                if (attributes[attNb] == "none" || attributes[attNb] == "solid"
                        || attributes[attNb] == "dotted") {
                    m_strType = attributes[attNb];
                } else if (MathUsefull.IsNumber(attributes[attNb]
                                .Replace("px", string.Empty))) {
                    m_nSize = Converter.ToInt(attributes[attNb].Replace("px", string.Empty));
                } else if (attributes[attNb] != string.Empty) {
                    m_strHexaColor = VelsaTix.Core.HexaColor.FromNamedColor(attributes[attNb]);
                }
            }
        }
        #endregion Protected Methods

        #region ICSSBorders members

        public string Type {
            get { return m_strType; }
            set { m_strType = value; }
        }

        public string HexaColor {
            get { return m_strHexaColor; }
            set { m_strHexaColor = value; }
        }

        public int Size {
            get { return m_nSize; }
            set { m_nSize = value; }
        }

        /// <summary>
        /// The first call builds and stores "size type color", leaving the size blank when it is 0
        /// (e.g. " none #000000"); every later call, and any call after a parsed definition,
        /// returns the stored string.
        /// </summary>
        public string GetDefinition() {
            if (m_strDefinition == string.Empty) {
                string strSz = string.Empty;
                if (m_nSize > 0)
                    strSz = m_nSize.ToString() + "px";
                m_strDefinition = strSz + " " + m_strType + " " + m_strHexaColor;
            }
            return m_strDefinition;
        }
        #endregion
    }
}
