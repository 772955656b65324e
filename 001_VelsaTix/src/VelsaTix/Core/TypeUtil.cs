namespace VelsaTix.Core
{
    /// <summary>
    /// Type tests on the values that JSON.JsonDecode gives: Hashtable for objects, ArrayList for
    /// arrays, Double for numbers (any numeric value counts), Boolean for true/false, String for strings.
    /// </summary>
    public static class TypeUtil
    {
        public static bool IsHash(object o)
        {
            return o is System.Collections.Hashtable;
        }
        public static bool IsString(object o)
        {
            return o is string;
        }
        public static bool IsNumber(object o)
        {
            return o is double || o is float || o is decimal || o is int || o is long || o is short
                || o is byte || o is uint || o is ulong || o is ushort || o is sbyte;
        }
        public static bool IsBoolean(object o)
        {
            return o is bool;
        }
    }
}
