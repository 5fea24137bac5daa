/*
 * Adds random helpers to Random: doubles within a range, letter strings, weighted booleans and
 * alphanumeric strings. The range overload on Random hands its NextDouble method to the Func
 * overload, so both share one mapping.
 */
using MelraLin.Utils.Math;
using System;
using System.Text;

namespace MelraLin.Utils.Extensions
{

    public static class RandomExtensions
    {

        public static double NextDouble(
            this Random r,
            double min,
            double max
        )
        {
            return NextDouble(r.NextDouble, min, max);
        }

        public static double NextDouble(
            Func<double> r,
            double min,
            double max
        )
        {
            // Maps the sample from the range 0..1 onto min..max through MathUtils.Lerp.
            return MathUtils.Lerp(r(), 0, 1, min, max);
        }

        /// <summary>
        /// Generates a random string with the given length using letters
        /// </summary>
        /// <param name="size">Size of the string</param>
        /// <param name="lowerCase">If true, generate lowercase string, otherwise uppercase</param>
        /// <returns>Random string</returns>
        public static string NextString(this Random r, int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder(size);
            // Codes 97 and 65 are 'a' and 'A'; the cast truncates 26 times a sample below one to
            // 0..25, so a sample of 0.5 gives 13 and the character 110, 'n'.
            int start = (lowerCase ? 97 : 65);
            for (int i = 0; i < size; i++)
                builder.Append((char)(26 * r.NextDouble() + start));
            return builder.ToString();
        }

        public static bool NextBool(this Random r, double chance = 0.50f)
        {
            // True when the sample exceeds 1 minus chance; with chance 0.25 it is true only for
            // samples above 0.75.
            return r.NextDouble() > 1f - chance;
        }

        public static string GetRandomAlphaNumChars(this Random random, uint length, bool onlyLowerCase = false)
        {
            const string validRandomPasswordChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] chars = new char[length];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = validRandomPasswordChars[random.Next(validRandomPasswordChars.Length)];
            }
            string toRet = new string(chars);
            // Lowering happens after picking, so both upper and lower letters come out lowercase.
            if (onlyLowerCase) toRet = toRet.ToLower();
            return toRet;
        }
    }

}
