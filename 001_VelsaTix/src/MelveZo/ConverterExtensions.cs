namespace MelveZo
{
    /// <summary>
    /// The Converter methods as extension methods: "0".ToDouble(), "1".ToBoolean(), "12".IsNumber(), "#ff0000".HexToUInt().
    /// </summary>
    public static class ConverterExtensions
    {
        public static bool ToBoolean(this string Value)
        {
            return Converter.ToBoolean(Value);
        }
        public static int ToInt(this string Value)
        {
            return Converter.ToInt(Value);
        }
        public static bool IsNumber(this string Value)
        {
            return MathUsefull.IsNumber(Value);
        }
        public static double ToDouble(this string Value)
        {
            return Converter.ToDouble(Value);
        }
        [System.CLSCompliant(false)]
        public static uint HexToUInt(this string HexColor)
        {
            return Converter.HexToUInt(HexColor);
        }
        public static string IntToHex(this int IntColor)
        {
            return Converter.IntToHex(IntColor);
        }
    }
}
