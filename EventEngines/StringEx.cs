/*
 * String replacement helpers. ReplaceCaseInsensitiveFind uses Regex with the search text escaped.
 * The Replace overloads scan with IndexOf under a chosen StringComparison, and ReplaceIgnoreCase
 * uses OrdinalIgnoreCase.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EventEngines
{
    internal static class StringEx
    {
        /// <summary>
        /// findMe matches literally and ignores case. Each "$" followed by digits in newValue is
        /// doubled, so "$5" is inserted as the text "$5" and not read as a group reference.
        /// </summary>
        public static string ReplaceCaseInsensitiveFind(this string str, string findMe, string newValue)
        {
            return Regex.Replace(
         str,
         Regex.Escape(findMe),
         Regex.Replace(newValue, @"\$[0-9]+", @"$$$0"),
         RegexOptions.IgnoreCase);

        }
        public static string ReplaceIgnoreCase(this string original, string pattern, string replacement)
        {
            return Replace(original, pattern, replacement, StringComparison.OrdinalIgnoreCase);
        }

        public static string Replace(this string original, string pattern, string replacement, StringComparison comparisonType)
        {
            return Replace(original, pattern, replacement, comparisonType, -1);
        }

        /// <summary>
        /// A null original gives null, and an empty pattern returns the original. Matches are
        /// replaced left to right without overlap. Example: "aXbx" with pattern "x",
        /// OrdinalIgnoreCase and replacement "-" finds matches at 1 and 3, appends "a", "-", "b",
        /// "-" and then the empty tail, giving "a-b-".
        /// </summary>
        public static string Replace(this string original, string pattern, string replacement, StringComparison comparisonType, int stringBuilderInitialSize)
        {
            if (original == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(pattern))
            {
                return original;
            }

            int posCurrent = 0;
            int lenPattern = pattern.Length;
            int idxNext = original.IndexOf(pattern, comparisonType);
            // A negative size means a starting capacity of min(4096, original length).
            StringBuilder result = new StringBuilder(stringBuilderInitialSize < 0 ? Math.Min(4096, original.Length) : stringBuilderInitialSize);

            while (idxNext >= 0)
            {
                result.Append(original, posCurrent, idxNext - posCurrent);
                result.Append(replacement);

                posCurrent = idxNext + lenPattern;

                idxNext = original.IndexOf(pattern, posCurrent, comparisonType);
            }

            result.Append(original, posCurrent, original.Length - posCurrent);

            return result.ToString();
        }

    }
}
