/*
 * Rates how strong a password is and creates random passwords. GetQualityLevel turns the character
 * classes present into an alphabet size via GetPasswordWeight, estimates entropy bits as length
 * times log2 of that size, maps the bits onto the eQualityLevel thresholds and then adjusts the
 * result by alphabet size and length. Generate builds a password of 10 to 15 characters by cycling
 * through four character groups so that every run of four characters holds one from each group,
 * with each draw coming from RNGCryptoServiceProvider through NextRandom. The class is abstract
 * and has only static members, so it is used without instances.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace VelsaTix.Security
{
	public abstract class PasswordPolicy
	{
		#region Constants
		/// <summary>
		/// Sets the lower bound of a generated password's length and is also the weight
		/// GetPasswordWeight adds when a digit is present.
		/// </summary>
		private const int DefaultMinPasswordLength = 10;
		private const int DefaultMaxPasswordLength = 15;
		/// <summary>
		/// These are the generator's character groups; ToCharArray copies them on each call, so the
		/// in-place shuffling in Generate never changes these strings.
		/// </summary>
		private const string PasswordCharsLcase = "abcdefgijkmnopqrstwxyz";
		private const string PasswordCharsUcase = "ABCDEFGHJKLMNPQRSTWXYZ";
		private const string PasswordCharsNumeric = "23456789";
		private const string PasswordCharsSpecial = "*$-+?_&=!%{}/";
		#endregion

		#region enum eQualityLevel
		/// <summary>
		/// Each value is an entropy threshold in bits (32, 64, 128, 256) that GetQualityLevel
		/// compares against; only Weak, Mediocre and Good act as upper limits, and anything above
		/// 128 bits is Great.
		/// </summary>
		public enum eQualityLevel
		{
			Weak =  0x20,
			Mediocre =  0x40,
			Good =  0x80,
			Great =  0x100
		}
		#endregion

		#region GetQualityLevel, GetPasswordWeight, ContainsNumbers, ContainsLowerCaseChars, ContainsUpperCaseChars, ContainsPunctuation
		public static eQualityLevel GetQualityLevel(string password)
		{
			// A null password throws from the regex checks in GetPasswordWeight.
			int weight = GetPasswordWeight(password);
			// log2(weight^length) equals length × log2(weight): "abc123" has weight 36 and length
			// 6, about 31 bits, so Weak. An empty password gives log2(1) = 0 and weight 0 gives
			// log of 0, negative infinity, so both are Weak.
			double delta = Math.Log(Math.Pow(weight, password.Length)) / Math.Log(2);
			eQualityLevel level = eQualityLevel.Weak;

			if (delta <= Convert.ToDouble(eQualityLevel.Weak))
				level = eQualityLevel.Weak;
			else if (delta <= Convert.ToDouble(eQualityLevel.Mediocre))
				level = eQualityLevel.Mediocre;
			else if (delta <= Convert.ToDouble(eQualityLevel.Good))
				level = eQualityLevel.Good;
			else if (delta > Convert.ToDouble(eQualityLevel.Good))
				level = eQualityLevel.Great;

			// These adjustments run in order, so one rule can undo another; 93 is reached only
			// when all four classes are present. For "abcdefgh" (weight 26, about 37.6 bits) the
			// level starts as Mediocre, drops to Weak because 26 < 36, then returns to Mediocre
			// because the length is at least 7.
			if (level == eQualityLevel.Great && weight < 93)
				level = eQualityLevel.Good;

			if (level == eQualityLevel.Good && weight == 93)
				level = eQualityLevel.Great;

			if (level == eQualityLevel.Good && weight < 62)
				level = eQualityLevel.Mediocre;

			if (level == eQualityLevel.Mediocre && weight >= 62)
				level = eQualityLevel.Good;

			if (level == eQualityLevel.Mediocre && weight < 36)
				level = eQualityLevel.Weak;

			if (level == eQualityLevel.Weak && password.Length >= 7)
				level = eQualityLevel.Mediocre;

			return level;
		}

		/// <summary>
		/// Sums an assumed size for each class present, giving 0 to 93; the punctuation test
		/// matches any non-word character, '|' or '_', so spaces and non-ASCII symbols count too.
		/// </summary>
		private static int GetPasswordWeight(string password)
		{
			int weight = 0;

			if (ContainsNumbers(password))
				weight += DefaultMinPasswordLength; // 10

			if (ContainsLowerCaseChars(password))
				weight += 26; // number of chars in the character class

			if (ContainsUpperCaseChars(password))
				weight += 26; // number of chars in the character class

			if (ContainsPunctuation(password))
				weight += 31; // number of chars in the character class

			return weight;
		}

		private static bool ContainsNumbers(string str)
		{
			Regex regex = new Regex("[\\d]");
			return regex.IsMatch(str);
		}

		private static bool ContainsLowerCaseChars(string str)
		{
			Regex regex = new Regex("[a-z]");
			return regex.IsMatch(str);
		}

		private static bool ContainsUpperCaseChars(string str)
		{
			Regex regex = new Regex("[A-Z]");
			return regex.IsMatch(str);
		}

		private static bool ContainsPunctuation(string str)
		{
			Regex regex = new Regex("[\\W|_]");
			return regex.IsMatch(str);
		}
		#endregion

		#region Generate, Generate(int, int)
		public static string Generate()
		{
			return Generate(DefaultMinPasswordLength, DefaultMaxPasswordLength);
		}

		private static string Generate(int minLength, int maxLength)
		{
			// Rejects non-positive or reversed bounds with null; the public overload always passes
			// 10 and 15.
			if (false == (minLength > 0 && maxLength > 0 && minLength <= maxLength))
				return null;

			char[][] charGroups = new char[][] {
				PasswordCharsLcase.ToCharArray(),
				PasswordCharsUcase.ToCharArray(),
				PasswordCharsNumeric.ToCharArray(),
				PasswordCharsSpecial.ToCharArray()
			};

			int[] remainingCharsCount = new int[charGroups.Length];
			for (int i = 0; i < remainingCharsCount.Length; i++)
				remainingCharsCount[i] = charGroups[i].Length;

			int[] typesList = new int[charGroups.Length];
			for (int i = 0; i < typesList.Length; i++)
				typesList[i] = i;

			RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider();

			// NextRandom's upper bound is exclusive, hence maxLength + 1, which gives lengths 10
			// to 15.
			char[] passwordChars = minLength < maxLength ? new char[NextRandom(rnd, minLength, (maxLength + 1))] : new char[minLength];
			// Slots 0..typesLeftCount of typesList hold the groups still unused in the current
			// round of four. The chosen group is swapped to the top slot and the count drops, so
			// every four consecutive characters use each group once.
			int typesLeftCount = typesList.Length - 1;

			for (int i = 0; i < passwordChars.Length; i++)
			{
				// Get a random group id
				int randomTypeIndex;

				// With one group left its index is 0; NextRandom(0, 1) would also return 0.
				if (typesLeftCount == 0)
					randomTypeIndex = 0;
				else
					randomTypeIndex = NextRandom(rnd, 0, typesLeftCount);

				// Get the group indice from the "typesList"
				int randomType = typesList[randomTypeIndex];


				// Generate the next character. The idea is to always form a random character sequence, never more
				// of the same type (i.e. uppcase -> lowercase -> number -> punctuation -> uppercase...), using all the character
				// from a type group and mixing the remaining chars too.
				int lastIndexByType = remainingCharsCount[randomType] - 1;
				// Within a group the same swap-to-end scheme applies, so no character repeats
				// until the whole group is drawn and its count is restored; each group is used at
				// most four times in 15 characters, so one password never repeats a character.
				int randomCharIndex = lastIndexByType == 0 ? 0 : NextRandom(rnd, 0, lastIndexByType + 1);

				passwordChars[i] = charGroups[randomType][randomCharIndex];

				if (lastIndexByType == 0)
				{
					// Restore the number chars
					remainingCharsCount[randomType] = charGroups[randomType].Length;
				}
				else
				{
					if (lastIndexByType != randomCharIndex)
					{
						char temp = charGroups[randomType][lastIndexByType];
						charGroups[randomType][lastIndexByType] = charGroups[randomType][randomCharIndex];
						charGroups[randomType][randomCharIndex] = temp;
					}

					remainingCharsCount[randomType]--;
				}

				if (typesLeftCount == 0)
					typesLeftCount = typesList.Length - 1;
				else
				{
					if (typesLeftCount != randomTypeIndex)
					{
						int temp = typesList[typesLeftCount];
						typesList[typesLeftCount] = typesList[randomTypeIndex];
						typesList[randomTypeIndex] = temp;
					}

					typesLeftCount--;
				}
			}

			string result = new string(passwordChars);
			return result;
		}

		/// <summary>
		/// Returns a value in [minValue, maxValue) by reducing four random bytes modulo the range
		/// size; an empty or reversed range returns minValue.
		/// </summary>
		private static int NextRandom(RNGCryptoServiceProvider rnd, int minValue, int maxValue)
		{
			if (maxValue <= minValue)
				return minValue;

			byte[] bytes = new byte[4];
			rnd.GetBytes(bytes);
			uint value = BitConverter.ToUInt32(bytes, 0);
			return minValue + (int)(value % (uint)(maxValue - minValue));
		}
		#endregion
	}
}
