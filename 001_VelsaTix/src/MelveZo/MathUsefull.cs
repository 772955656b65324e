/*
 * Checks whether text holds a number and inspects its form; GetDecimalCount and IsPercentage both
 * call IsNumber first and give 0 or false for anything it rejects.
 */
using System;
using System.Security.Cryptography;

namespace MelveZo
{
	public sealed class MathUsefull
	{
		public const string COMA = ",";
		public const string POINT = ".";
		public const string PERCENTAGE_SIGN = "%";

		public static bool IsNumber(object Value)
		{
            if (Value.ToString() == string.Empty)
            {
                return false;
            }
			string val =Value.ToString().Replace("%",string.Empty);
			val = val.Replace(" ",string.Empty);
			//try with point separator
            double r;
            if (double.TryParse(val, out r))
            {
                return true;
            }
			
			//try with comma separator
			val = val.Replace(MathUsefull.POINT, string.Empty);
			// Thousands points are dropped and the decimal comma becomes a point, so "1.234,5" is
			// retried as "1234.5".
			val = val.Replace(MathUsefull.COMA,MathUsefull.POINT);
            return double.TryParse(val, out r);
		}

		public static int GetDecimalCount(object Value, string DecimalSymbol)
		{
			if(!MathUsefull.IsNumber(Value.ToString()))
			{
				return 0;
			}
			string val = Value.ToString();
			val = val.Replace("%",string.Empty);
			val = val.Replace(" ",string.Empty);
			if(DecimalSymbol == MathUsefull.POINT)
			{
				val= val.Replace(MathUsefull.COMA,string.Empty);
			}
			// Exactly one symbol must appear: with "." the text "1,234.56" gives 2, but "1.2.3"
			// splits into three parts and gives 0.
			string[] parts = val.Split(DecimalSymbol.ToCharArray());
			if(parts.Length == 2)
			{
				return parts[1].Length;
			}
			else
			{
				return 0;
			}
		}

		public static bool IsPercentage(object Value)
		{
			if(!MathUsefull.IsNumber(Value.ToString()))
			{
				return false;
			}
			// An index above 0 means the sign must follow some character, so "5%" counts as a
			// percentage but "%5" does not.
			if(Value.ToString().IndexOf("%") > 0)
			{
				return true;
			}
			return false;
		}
	}
}
