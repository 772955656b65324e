using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

namespace VelreNix
{
    public abstract class PasswordPolicy
    {
        private static int DEFAULT_MIN_PASSWORD_LENGTH = 10;
        private static int DEFAULT_MAX_PASSWORD_LENGTH = 15;

        private static string PASSWORD_CHARS_LCASE = "abcdefgijkmnopqrstwxyz";
        private static string PASSWORD_CHARS_UCASE = "ABCDEFGHJKLMNPQRSTWXYZ";
        private static string PASSWORD_CHARS_NUMERIC = "23456789";
        private static string PASSWORD_CHARS_SPECIAL = "*$-+?_&=!%{}/";

        public enum eQualityLevel
        {
            Weak = 32,
            Mediocre = 64,
            Good = 128,
            Great = 256
        }

        public static eQualityLevel GetQualityLevel(string Password)
        {

            int passwordWeight = GetPasswordWeight(Password);
            // This is Length * log2(weight). Example: weight 62 and 10 characters gives about 59.5
            // bits, which is Mediocre. Weight 0 gives negative infinity and an empty string gives
            // 0, so both end up Weak. A very long password can make Pow overflow to infinity,
            // which lands in Great.
            double test = Math.Log(Math.Pow(passwordWeight, Password.Length)) / Math.Log(2);

            eQualityLevel p = eQualityLevel.Weak;
            // The enum values double as entropy thresholds in bits, so renumbering a member
            // changes where ratings fall.
            if (test <= Convert.ToDouble(eQualityLevel.Weak))
                p = eQualityLevel.Weak;
            else if (test <= Convert.ToDouble(eQualityLevel.Mediocre))
                p = eQualityLevel.Mediocre;
            else if (test <= Convert.ToDouble(eQualityLevel.Good))
                p = eQualityLevel.Good;
            else if (test > Convert.ToDouble(eQualityLevel.Good))
                p = eQualityLevel.Great;


            // These adjustments run in order and each one sees the result of the one before. For
            // example, a Mediocre raised to Good at 116 is never lowered again by 113, because 113
            // has already run.
            if (p == eQualityLevel.Great && passwordWeight < 93)
                p = eQualityLevel.Good;

            // Weight 93 means all four classes (10+26+26+31).
            if (p == eQualityLevel.Good && passwordWeight == 93)
                p = eQualityLevel.Great;

            // Below 62 means the full set of letters in both cases plus digits is not present.
            // Combinations that include punctuation can still reach 62 or more, such as 67 or 83.
            if (p == eQualityLevel.Good && passwordWeight < 62)
                p = eQualityLevel.Mediocre;

            if (p == eQualityLevel.Mediocre && passwordWeight >= 62)
                p = eQualityLevel.Good;

            // Below 36 means only one class is present (10, 26 or 31).
            if (p == eQualityLevel.Mediocre && passwordWeight < 36)
                p = eQualityLevel.Weak;

            // This runs last, so a password of 7 or more characters is never rated Weak, even with
            // a single class.
            if (p == eQualityLevel.Weak && Password.Length >= 7)
                p = eQualityLevel.Mediocre;

            return p;
        }

        /// <summary>
        /// The weight is an estimate of the character pool size, from 0 to 93. It counts fixed
        /// class sizes, not the sets used by Generate.
        /// </summary>
        private static int GetPasswordWeight(string Password)
        {
            int points = 0;

            if (ContainsNumbers(Password)) points += 10;
            if (ContainsLowerCaseChars(Password)) points += 26;
            if (ContainsUpperCaseChars(Password)) points += 26;
            if (ContainsPunctuation(Password)) points += 31;

            return points;
        }

        private static Boolean ContainsNumbers(string str)
        {
            // In .NET, \d also matches non-ASCII Unicode digits.
            Regex ex = new Regex(@"[\d]");
            return (ex.IsMatch(str));
        }

        private static Boolean ContainsLowerCaseChars(string str)
        {
            Regex ex = new Regex(@"[a-z]");
            return (ex.IsMatch(str));
        }

        private static Boolean ContainsUpperCaseChars(string str)
        {
            Regex ex = new Regex(@"[A-Z]");
            return (ex.IsMatch(str));
        }

        private static Boolean ContainsPunctuation(string str)
        {
            // Underscore is a word character, so \W alone would not count it as punctuation.
            Regex ex = new Regex(@"[\W|_]");
            return (ex.IsMatch(str));
        }


        /// <summary>
        /// The length is drawn from 10 to 15 inclusive, because the upper bound passed to
        /// NextRandom is maxLength + 1. Groups are used without repeats until all four are taken,
        /// so any password of 4 or more characters has weight 93. At 10 characters that is about
        /// 65.4 bits, which rates Great.
        /// </summary>
        public static string Generate()
        {
            return Generate(DEFAULT_MIN_PASSWORD_LENGTH, DEFAULT_MAX_PASSWORD_LENGTH);
        }

        private static string Generate(int length)
        {
            return Generate(length, length);
        }

        /// <summary>
        /// Returns a cryptographically strong random integer
        /// in the range [minValue, maxValue).
        /// </summary>
        private static int NextRandom(RNGCryptoServiceProvider rng, int minValue, int maxValue)
        {
            // An empty or inverted range returns minValue instead of throwing.
            if (maxValue <= minValue)
                return minValue;

            uint range = (uint)(maxValue - minValue);
            // Values at or above limit are rejected so each residue stays equally likely. Example:
            // with range 10, uint.MaxValue % 10 is 5, so the top 6 values are redrawn, leaving
            // 4294967290 values, a multiple of 10.
            uint limit = uint.MaxValue - (uint.MaxValue % range);
            byte[] buffer = new byte[4];
            uint value;
            do
            {
                rng.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            } while (value >= limit);

            // maxValue is exclusive, so callers pass max + 1 for an inclusive bound.
            return minValue + (int)(value % range);
        }

        /// <summary>
        /// Generates a random password
        /// </summary>
        private static string Generate(int minLength, int maxLength)
        {
            // Make sure that input parameters are valid.
            if (minLength <= 0 || maxLength <= 0 || minLength > maxLength)
                return null;

            // Create a local array containing supported password characters
            // grouped by types.
            char[][] charGroups = new char[][] 
            {
                PASSWORD_CHARS_LCASE.ToCharArray(),
                PASSWORD_CHARS_UCASE.ToCharArray(),
                PASSWORD_CHARS_NUMERIC.ToCharArray(),
                PASSWORD_CHARS_SPECIAL.ToCharArray()
            };

            // Use this array to track the number of unused characters in each
            // character group.
            int[] charsLeftInGroup = new int[charGroups.Length];

            // Initially, all characters in each group are not used.
            for (int i = 0; i < charsLeftInGroup.Length; i++)
                charsLeftInGroup[i] = charGroups[i].Length;

            // Use this array to track (iterate through) unused character groups.
            int[] leftGroupsOrder = new int[charGroups.Length];

            // Initially, all character groups are not used.
            for (int i = 0; i < leftGroupsOrder.Length; i++)
                leftGroupsOrder[i] = i;

            // All random choices come from a cryptographic random number generator.
            RNGCryptoServiceProvider oRng = new System.Security.Cryptography.RNGCryptoServiceProvider();

            // This array will hold password characters.
            char[] password = null;

            // Allocate appropriate memory for the password.
            if (minLength < maxLength)
                password = new char[NextRandom(oRng, minLength, maxLength + 1)];
            else
                password = new char[minLength];

            // Index of the next character to be added to password.
            int nextCharIdx;

            // Index of the next character group to be processed.
            int nextGroupIdx;

            // Index which will be used to track not processed character groups.
            int nextLeftGroupsOrderIdx;

            // Index of the last non-processed character in a group.
            int lastCharIdx;

            // Index of the last non-processed group.
            int lastLeftGroupsOrderIdx = leftGroupsOrder.Length - 1;

            // Generate password characters one at a time.
            for (int i = 0; i < password.Length; i++)
            {
                // If only one character group remained unprocessed, process it;
                // otherwise, pick a random character group from the unprocessed
                // group list. To allow a special character to appear in the
                // first position, increment the second parameter of the Next
                // function call by one, i.e. lastLeftGroupsOrderIdx + 1.
                if (lastLeftGroupsOrderIdx == 0)
                    nextLeftGroupsOrderIdx = 0;
                else
                    nextLeftGroupsOrderIdx = NextRandom(oRng, 0,
                                    lastLeftGroupsOrderIdx);

                // Get the actual index of the character group, from which we will
                // pick the next character.
                nextGroupIdx = leftGroupsOrder[nextLeftGroupsOrderIdx];

                // Get the index of the last unprocessed characters in this group.
                lastCharIdx = charsLeftInGroup[nextGroupIdx] - 1;

                // If only one unprocessed character is left, pick it; otherwise,
                // get a random character from the unused character list.
                if (lastCharIdx == 0)
                    nextCharIdx = 0;
                else
                    nextCharIdx = NextRandom(oRng, 0, lastCharIdx + 1);

                // Add this character to the password.
                password[i] = charGroups[nextGroupIdx][nextCharIdx];

                // If we processed the last character in this group, start over.
                if (lastCharIdx == 0)
                    charsLeftInGroup[nextGroupIdx] =
                                              charGroups[nextGroupIdx].Length;
                // There are more unprocessed characters left.
                else
                {
                    // Swap processed character with the last unprocessed character
                    // so that we don't pick it until we process all characters in
                    // this group.
                    if (lastCharIdx != nextCharIdx)
                    {
                        // This swap only reorders the local array from ToCharArray, so the static
                        // character strings never change.
                        char temp = charGroups[nextGroupIdx][lastCharIdx];
                        charGroups[nextGroupIdx][lastCharIdx] =
                                    charGroups[nextGroupIdx][nextCharIdx];
                        charGroups[nextGroupIdx][nextCharIdx] = temp;
                    }
                    // Decrement the number of unprocessed characters in
                    // this group.
                    charsLeftInGroup[nextGroupIdx]--;
                }

                // If we processed the last group, start all over.
                if (lastLeftGroupsOrderIdx == 0)
                    lastLeftGroupsOrderIdx = leftGroupsOrder.Length - 1;
                // There are more unprocessed groups left.
                else
                {
                    // Swap processed group with the last unprocessed group
                    // so that we don't pick it until we process all groups.
                    if (lastLeftGroupsOrderIdx != nextLeftGroupsOrderIdx)
                    {
                        int temp = leftGroupsOrder[lastLeftGroupsOrderIdx];
                        leftGroupsOrder[lastLeftGroupsOrderIdx] =
                                    leftGroupsOrder[nextLeftGroupsOrderIdx];
                        leftGroupsOrder[nextLeftGroupsOrderIdx] = temp;
                    }
                    // Decrement the number of unprocessed groups.
                    lastLeftGroupsOrderIdx--;
                }
            }
            // Convert password characters into a string and return the result.
            string x = new string(password);
            return x;
        }
    }
}
