using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Mail;
using System.Text;

using VelsaTix.Security.XSS;

namespace MelveZo
{
    /// <summary>
    ///		This class converts a specified Value (generally a string) into another type 
    ///		using the CultureInfo informations User.MyNumberInfo.
    ///		Example Double used for calculations are returned into a simple string and 
    ///		preserve the double value.
    ///		If a Value is not defined, a default value is returned.
    ///		Example User: "0".ToDouble(); => return 0.0;
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// The leading space lets several results be appended straight after an element name, e.g.
        /// ` width="12"` followed by ` height="4"`.
        /// </summary>
        private const string ATTRIBUTES_FORMAT = " {0}=\"{1}\"";
        private static System.Globalization.NumberFormatInfo m_MyNumberInfo;
        /// <summary>
        /// Built once, on the first call, and then shared by every conversion. It differs from the
        /// invariant defaults only in its decimal and group separators.
        /// </summary>
        private static System.Globalization.NumberFormatInfo GetNumberCultureInfo()
        {
            if (m_MyNumberInfo != null)
            {
                //return the UserNumberInfo if exists
                return m_MyNumberInfo;
            }
            else
            {
                //create a new UserNumberInfo with default settings
                m_MyNumberInfo = new System.Globalization.NumberFormatInfo();
                m_MyNumberInfo.NumberDecimalSeparator = ".";
                m_MyNumberInfo.NumberGroupSeparator = " ";
                return m_MyNumberInfo;
            }
        }

        /// <summary>
        /// Value must not be null. The callers that accept null check before calling. Example: "(12
        /// 345.5%)" becomes "12345.5". Dropping the parentheses also means "(5)" reads as 5, not
        /// -5.
        /// </summary>
        public static string CleanStringForNumberFormatting(string Value)
        {
            string strResult = Value.Replace("%", string.Empty);
            strResult = strResult.Replace("(", string.Empty);
            strResult = strResult.Replace(")", string.Empty);
            strResult = strResult.Replace(" ", string.Empty);
            return strResult;
        }

        #region Double
        /// <summary>
        ///		Converts the specified Value into a double
        /// </summary>
        public static double ToDouble(string Value)
        {
            // Value must not be null here; it is not turned into 0 as in ToFloat. Example: "12.5%"
            // gives 12.5.
            string cleanValue = CleanStringForNumberFormatting(Value);
            double result;
            // The fixed "." format is tried first, so "1.5" keeps its meaning under a culture
            // whose decimal separator is ",". The current culture is only the fallback.
            if (double.TryParse(cleanValue, System.Globalization.NumberStyles.Float, GetNumberCultureInfo(), out result)
                || double.TryParse(cleanValue, out result))
            {
                return result;
            }
            //Use convert only if necessary because it's too heavy
            return System.Convert.ToDouble(cleanValue, GetNumberCultureInfo());
        }
        #endregion

        #region Float
        /// <summary>
        ///	Converts the specified Value into a simple/single-precision 
        ///	floating-point number using GetNumberCultureInfo()
        /// </summary>
        public static float ToFloat(string Value)
        {
            if (Value == null)
            {
                return 0F;
            }

            string cleanValue = CleanStringForNumberFormatting(Value);
            //Use fast method
            float result;
            if (float.TryParse(cleanValue, System.Globalization.NumberStyles.Float, GetNumberCultureInfo(), out result)
                || float.TryParse(cleanValue, out result))
            {
                return result;
            }
            //Use convert only if necessary because it's too heavy
            return System.Convert.ToSingle(cleanValue, GetNumberCultureInfo());
        }
        public static float ToFloat(int Value)
        {
            float result;
            //Use fast method
            if (float.TryParse(Value.ToString(), out result))
            {
                return result;
            }
            return System.Convert.ToSingle(Value, GetNumberCultureInfo());
        }
        public static float ToFloat(double Value)
        {
            float result;
            //Use fast method
            if (float.TryParse(Value.ToString(), out result))
            {
                return result;
            }
            return System.Convert.ToSingle(Value, GetNumberCultureInfo());
        }
        #endregion

        #region Integer (Int32)
        /// <summary>
        ///		Converts the specified Value into an integer (32 bits)
        /// </summary>
        public static int ToInt(string Value)
        {
            if (Value == null)
            {
                return 0;
            }
            else
            {
                string cleanValue = CleanStringForNumberFormatting(Value);
                //Use fast method
                int result;
                // Text that isn't a whole number, such as "1.5", or that is outside the Int32
                // range, fails this parse and then throws in the Convert call below.
                if (int.TryParse(cleanValue, out result))
                {
                    return result;
                }
                //Use convert only if necessary because it's too heavy
                return System.Convert.ToInt32(cleanValue, GetNumberCultureInfo());
            }
        }
        public static int ToInt(bool Value)
        {
            // True maps to -1 (all bits set), not 1. ToLong(bool) keeps the same rule.
            return Value ? -1 : 0;
        }
        /// <summary>
        ///		Converts the specified Value into an integer (32 bits)
        /// </summary>
        public static int ToInt(object Value)
        {
            if (Value == null)
            {
                return 0;
            }
            else
            {
                // Convert rounds a double or decimal to the nearest even integer, so 2.5 gives 2
                // and 3.5 gives 4. A value outside the Int32 range throws OverflowException.
                return System.Convert.ToInt32(Value, GetNumberCultureInfo());
            }
        }
        #endregion

        #region Integer64 (Int64)
        /// <summary>
        ///		Converts the specified Value into an integer (64 Bits)
        /// </summary>
        public static long ToLong(string Value)
        {
            if (Value == null)
            {
                return 0;
            }
            else
            {
                string cleanValue = CleanStringForNumberFormatting(Value);
                long result;
                if (long.TryParse(cleanValue, out result))
                {
                    return result;
                }
                return System.Convert.ToInt64(cleanValue, GetNumberCultureInfo());
            }

        }
        public static long ToLong(bool Value)
        {
            return Value ? -1 : 0;
        }
        /// <summary>
        ///		Converts the specified Value into an integer (64 Bits)
        /// </summary>
        public static long ToLong(object Value)
        {
            if (Value == null)
            {
                return 0;
            }
            else
            {
                return System.Convert.ToInt64(Value, GetNumberCultureInfo());
            }
        }
        #endregion

        #region COORDINATES
        #region Pixel-Point
        /// <summary>
        ///		Converts an int (Pixel) into a Point (double)
        /// </summary>
        public static double PixelToPoint(int Pixel)
        {
            //1 inch == 96 pixels
            //and 1 pouces (inch) = 72 Points (exactly)
            double point = Pixel / 96.0 * 72.0;
            // Example: 96 px gives 72 points, and 10 px gives 7.5.
            return point;
        }
        #endregion
        #endregion

        #region ROMAN/ALPHABET
        #region ROMAN
        /// <summary>
        ///		Converts an int into a roman number (I,V,X)
        /// </summary>
        public static string ToRomanNumber(int Number)
        {
            // 0 is written "N", since Roman numerals have no zero. Anything above 3999 would need
            // a fourth M, which the parser below rejects.
            if (Number < 0 || Number > 3999)
            {
                throw (new System.ArgumentException("Value must be in the range 0 - 3999"));
            }
            if (Number == 0)
            {
                return "N";
            }
            // Both arrays are paired by index and run from largest to smallest. They include the
            // subtractive pairs, so the greedy loop yields the short form: 1994 gives M, CM, XC,
            // IV = "MCMXCIV".
            int[] decimals = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

            StringBuilder sb = new StringBuilder();
            int remainder = Number;

            // 13 is the length of both arrays. They must stay in step with it.
            for (int i = 0; i < 13; i++)
            {
                while (remainder >= decimals[i])
                {
                    remainder -= decimals[i];
                    sb.Append(numerals[i]);
                }
            }

            return sb.ToString();
        }

        public static int FromRomanNumber(string RomanNumber)
        {
            // Case and surrounding blanks are ignored, so " xiv" reads as 14. An empty string
            // passes every check and returns 0. A null RomanNumber throws.
            string roman = RomanNumber.ToUpper().Trim();
            //Check if its equal to 0
            if (roman == "N")
            {
                return 0;
            }
            //Check non-sense
            if (roman.Split('V').Length > 2 || roman.Split('L').Length > 2 || roman.Split('D').Length > 2)
            {
                throw new ArgumentException("The letters V, L and D may only appear once in the entire Roman numeral string");
            }

            //one iteration per char
            int repCount = 1;
            //No repetitions yet!
            char prevChar = 'Z';
            // Rejects any letter outside IVXLCDM, and any run of four equal letters, e.g. "IIII".
            foreach (char c in roman)
            {
                if (!"IVXLCDM".Contains(c.ToString()))
                {
                    throw new ArgumentException("Invalid numeral");
                }

                if (c == prevChar)
                {
                    repCount++;
                    if (repCount == 4)
                    {
                        throw new ArgumentException("Too many repetitions exists");
                    }
                }
                else
                {
                    repCount = 1;
                    prevChar = c;
                }
            }

            //'calculate charValues
            System.Collections.Hashtable nums = new System.Collections.Hashtable();
            nums.Add("I", 1);
            nums.Add("V", 5);
            nums.Add("X", 10);
            nums.Add("L", 50);
            nums.Add("C", 100);
            nums.Add("D", 500);
            nums.Add("M", 1000);

            //next: calculate value of each item
            int idx = 0;
            System.Collections.ArrayList numbers = new System.Collections.ArrayList();
            int maxValue = 1000;
            for (; idx < roman.Length; idx++)
            {
                char c = roman[idx];
                int iVal = (int)nums[c.ToString()];

                //check for wrong order of numerals, i.E. IIX
                if (iVal > maxValue)
                {
                    throw new ArgumentException("Invalid numeral");
                }

                int iNextVal = 0;
                if (idx < roman.Length - 1)
                {
                    char nextChar = roman[idx + 1];
                    iNextVal = (int)nums[nextChar.ToString()];

                    if (iNextVal > iVal)
                    {
                        //numerals must be decreasing in value. Check for:
                        //  V, L, D - may not appear more than once in the entire roman numeral
                        //   I - may not be repeated more than 3 times
                        //   X - may only repeat up to 30
                        //   C - may only repeat up to 300
                        if ("IXC".IndexOf(c) == -1 || iNextVal > iVal * 10 ||
                            roman.Split(c).Length > 3)
                        {
                            throw new ArgumentException("Invalid numeral");
                        }

                        maxValue = iVal - 1;

                        //when next index is also true, then we calculate the value as decimal
                        iVal = iNextVal - iVal;
                        //skip next numeral, because it was already used
                        idx++;
                    }
                }
                numbers.Add(iVal);
            }

            //check if we are getting increasing numbers until we reached the pivot point
            for (int i = 0; i < numbers.Count - 1; i++)
            {
                if ((int)numbers[i] < (int)numbers[i + 1])
                {
                    throw new ArgumentException("Invalid numeral");
                }
            }
            //The numbers are now calculated- sum up only remaining numbers
            int iRetVal = 0;
            // Example: "MCMXCIV" gives the terms 1000, 900, 90 and 4, which sum to 1994.
            foreach (int i in numbers)
            {
                iRetVal += i;
            }

            return iRetVal;
        }
        #endregion

        #region Alphabet
        /// <summary>
        ///	Convert a Int value to string value using alphabet characteres.
        /// Example:
        ///		convert(1) = a, convert(2) = b, convert(26) = z, convert(27) = aa, convert(28) = ab, etc...
        /// </summary>
        public static string ToAlphabet(int Number)
        {
            int num = Number;
            // Zero and negative numbers give "a".
            if (num <= 0)
            {
                num = 1;
            }
            string r = string.Empty;

            if (num <= 26)
            {
                return IntToAlphaChar(num);
            }
            while (num > 26)
            {
                // This is bijective base 26, with digits 1 to 26 and no zero. A remainder of 0
                // stands for 'z' and borrows one from the quotient. Example: 52 gives 'z' with 1
                // left, which is "a", so the result is "az". 702 gives "zz".
                int i = num % 26;
                num /= 26;
                if (i <= 0)
                {
                    i = 26;
                    num--;
                }
                r = IntToAlphaChar(i) + r;
            }
            if (num <= 0)
            {
                num = 26;
            }
            r = IntToAlphaChar(num) + r;
            return r;
        }

        private static string IntToAlphaChar(int Number)
        {
            if (Number > 26)
            {
                throw new System.ArgumentException("The number must be on following range [1-26]");
            }
            // 97 is 'a', so 1 gives 'a' and 26 gives 'z'.
            return ((char)((char)(97 + (Number - 1)))).ToString();
        }
        #endregion
        #endregion

        #region BOOLEAN
        /// <summary>
        ///	Converts the specified value to boolean (value expected: true or false)
        ///	Return False if the Value is [null,empty,0,False] and True otherwise
        /// </summary>
        public static bool ToBoolean(string Value)
        {
            if (Value == null)
            {
                return false;
            }
            if (Value == string.Empty)
            {
                return false;
            }
            // Only null, empty, "false" in any case, and "0" give false. Any other text, such as
            // "no" or " ", gives true.
            if (Value.ToLower() == "false")
            {
                return false;
            }
            if (Value == "0")
            {
                return false;
            }
            return true;
        }

        public static bool ToBoolean(object value)
        {
            // Unlike the string overload, a string passed as object must read "true" or "false",
            // or FormatException is thrown; "0" throws here. Numbers are true when non-zero.
            return value != null && System.Convert.ToBoolean(value);
        }
        #endregion

        #region COLOR
        /// <summary>
        ///		Converts a Hex Color into an unsigned integer 
        /// </summary>
        /// <example> 
        ///		Converts  the string #ff0000 into unsigned integer value 255
        /// </example>
        [CLSCompliant(false)]
        public static uint HexToUInt(string HexColor)
        {
            Color c = HexToColor(HexColor);
            // Packs the colour with red in the low byte (B*65536 + G*256 + R). So "#ff0000" gives
            // 255 and "#0000ff" gives 16711680.
            Int32 lColor = ((c.B * 256) + c.G) * 256 + c.R;
            return System.Convert.ToUInt32(lColor);
        }
        /// <summary>
        ///		Converts a Hex Color into an ARGB integer 
        /// </summary>
        /// <example> 
        ///		Converts  the string #ff0000 into integer value -65536
        /// </example>
        public static int HexToInt(string HexColor)
        {

            try
            {
                Color c = HexToColor(HexColor);
                // ToArgb puts alpha in the top byte. So an opaque "#ff0000" is 0xFFFF0000, which
                // as an int is -65536.
                return c.ToArgb();
            }
            catch
            {
                return HexToColor("#ffffff").ToArgb();
            }
        }
        /// <summary>
        ///		Converts a Hex Color into a Color 
        /// </summary>
        /// <example> 
        ///		Converts  the string #ff0000 into System.Color
        /// </example>
        public static Color HexToColor(string HexColor)
        {
            try
            {
                // Text that FromHtml cannot read falls back to white. An empty string gives
                // Color.Empty, not white.
                Color c = System.Drawing.ColorTranslator.FromHtml(HexColor);
                return c;
            }
            catch
            {
                return System.Drawing.ColorTranslator.FromHtml("#ffffff");
            }
        }
        public static Color HexToColor(string HexColor, int Transparency)
        {
            Color c = Color.FromArgb(TransToAlpha(Transparency), HexToColor(HexColor));
            return c;
        }
        public static byte TransToAlpha(int Trans)
        {
            double transFactor = (double)Trans;
            // Trans is a percentage from 0 to 100, and the fraction is cut off. 0 gives 255
            // (opaque), 50 gives 127, and 100 gives 0.
            transFactor = 255 - (2.55 * transFactor);
            return (byte)transFactor;
        }

        public static string IntToHex(int IntColor)
        {
            // FromWin32 reads red from the low byte, the same order HexToUInt writes.
            Color c = System.Drawing.ColorTranslator.FromWin32(IntColor);
            string colorToHTML = ColorTranslator.ToHtml(c);
            return HexaColor.FromNamedColor(colorToHTML);
        }
        #endregion

        public static Font ToFont(string strFont)
        {
            // The text is read by the Font type converter, e.g. "Arial, 12pt".
            TypeConverter cvt = TypeDescriptor.GetConverter(typeof(Font));
            return ((Font)cvt.ConvertFromString(strFont));
        }

        public static string ToISODate(System.DateTime date)
        {
            // The "Z" is literal text and the time is not converted. Pass a UTC value for the
            // suffix to hold.
            return date.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        }
        public static string ToISODate(double date)
        {
            // The double is an OLE Automation date: whole days from its base day, plus the time as
            // a fraction. 0.5 means noon of that day.
            return Converter.ToISODate(System.DateTime.FromOADate(date));
        }
        public static bool IsValidEmail(string email)
        {
            try
            {
                MailAddress a = new MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static string HTMLEncode(string Text)
        {
            string result = Text;
            // Every "&" ends up as "&amp;", so text that is already encoded is encoded again:
            // "&lt;" becomes "&amp;lt;". Text must not be null. Input containing the placeholder
            // text itself also comes out as "&amp;".
            result = result.Replace("&", "[+espe+]");
            result = System.Web.HttpUtility.HtmlEncode(result);
            result = result.Replace("[+espe+]", "&amp;");
            return result;
        }
        public static string HTMLDecode(string Text)
        {
            string result = Text;
            result = System.Web.HttpUtility.HtmlDecode(Text);
            return result;
        }

        public static string RemoveHTML(string Text)
        {
            return RemoveHTML(Text, true);
        }

        /// <summary>
        /// Removes the tags of the text; Encode then HTML-encodes what is left.
        /// </summary>
        public static string RemoveHTML(string Text, bool Encode)
        {
            string result = Text;
            RequestCleaner.Clean(result);

            while (true)
            {
                // Each pass removes every copy of the first tag found. The loop stops once no "<"
                // is left, or once the first "<" has no ">" after it; that remainder stays as
                // text.
                int xIndex = result.IndexOf("<");
                if (xIndex == -1)
                    break;

                int yIndex = result.IndexOf(">", xIndex);
                if (yIndex == -1)
                    break;

                string resultingTag = result.Substring(xIndex, yIndex - xIndex + 1);
                result = result.Replace(resultingTag, string.Empty);
            }



            // With Encode, any "<" still left is written as "&lt;".
            return Encode ? Converter.HTMLEncode(result) : result;
        }

        /// <summary>
        /// Encodes only the characters that end a tag or an attribute: &amp; &lt; &gt; and quotes.
        /// </summary>
        public static string BasicHTMLEncode(string Text)
        {
            if (Text == null)
                return string.Empty;
            // "&" must be replaced first. Otherwise the "&" of "&lt;", "&gt;" and the rest would
            // be encoded a second time.
            return Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;")
                       .Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        /// <summary>
        /// The stream's whole content as base64; an empty string when it can't be read.
        /// </summary>
        public static string StreamToBase64String(System.IO.Stream Stream)
        {
            try
            {
                // Rewinding sends the whole content, whatever the current position. A stream that
                // cannot seek gives only what is left from its position. A null stream is caught
                // and gives an empty string.
                if (Stream.CanSeek)
                    Stream.Position = 0;
                System.IO.MemoryStream copy = new System.IO.MemoryStream();
                Stream.CopyTo(copy);
                return System.Convert.ToBase64String(copy.ToArray());
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A stream over the bytes the base64 text holds; null when the text isn't base64.
        /// </summary>
        public static System.IO.Stream StreamFromBase64String(string Base64)
        {
            try
            {
                // Null is read as empty text and gives an empty stream, not null. Only a
                // FormatException gives null.
                return new System.IO.MemoryStream(System.Convert.FromBase64String(Base64 ?? string.Empty));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static string GetXmlAttribute(string Name, int Value)
        {
            return GetXmlAttribute(Name, Value.ToString());
        }
        public static string GetXmlAttribute(string Name, bool Value)
        {
            // ToBoolean reads "1" back as true and "0" as false.
            string sValue = Value ? "1" : "0";
            return GetXmlAttribute(Name, sValue);
        }
        public static string GetXmlAttribute(string Name, double Value)
        {
            string sValue = Value.ToString();
            return GetXmlAttribute(Name, sValue);
        }
        public static string GetXmlAttribute(string Name, string Value)
        {
            // HTMLEncode turns quotes into "&quot;", so the value cannot close the attribute. Name
            // is written as given and must already be a valid attribute name.
            string val = RequestCleaner.Clean(Value);
            string htmlValue = Converter.HTMLEncode(val);
            return string.Format(ATTRIBUTES_FORMAT, Name, htmlValue);
        }

        public static string GetXmlValue(string DefaultValue, System.Xml.XmlAttribute Attribute)
        {
            if (Attribute == null)
            {
                return DefaultValue;
            }
            return Attribute.Value;
        }
        public static bool GetXmlValue(bool DefaultValue, System.Xml.XmlAttribute Attribute)
        {
            if (Attribute == null)
            {
                return DefaultValue;
            }
            // DefaultValue applies only when the attribute is missing. A present but empty
            // attribute reads as false.
            return Converter.ToBoolean(Attribute.Value);
        }
        public static int GetXmlValue(int DefaultValue, System.Xml.XmlAttribute Attribute)
        {
            if (Attribute == null)
            {
                return DefaultValue;
            }
            // A present but empty attribute does not fall back to DefaultValue. Empty text throws
            // in ToInt.
            return Converter.ToInt(Attribute.Value);
        }
        public static double GetXmlValue(double DefaultValue, System.Xml.XmlAttribute Attribute)
        {
            if (Attribute == null)
            {
                return DefaultValue;
            }
            return Converter.ToDouble(Attribute.Value);
        }
        /// <summary>
        /// The attribute's value as T, read like the typed overloads; DefaultValue when there is no attribute.
        /// </summary>
        public static T GetXmlValue<T>(T DefaultValue, System.Xml.XmlAttribute Attribute)
        {
            if (Attribute == null)
            {
                return DefaultValue;
            }
            object value;
            // int, bool, double and string follow the typed overloads. Any other T is converted
            // with the invariant culture.
            if (typeof(T) == typeof(int))
                value = Converter.ToInt(Attribute.Value);
            else if (typeof(T) == typeof(bool))
                value = Converter.ToBoolean(Attribute.Value);
            else if (typeof(T) == typeof(double))
                value = Converter.ToDouble(Attribute.Value);
            else if (typeof(T) == typeof(string))
                value = Attribute.Value;
            else
                value = System.Convert.ChangeType(Attribute.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            // Each branch boxes exactly T, so this unboxing cast matches.
            return (T)value;
        }
    }
}
