/*
 * String helpers that split text on a delimiter while keeping quoted parts whole, truncate text,
 * build a field=value match expression and format values for display.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvtBaseLibrary
{
    public static class Ext
    {                        		

        public static string[] SplitWhilePreservingQuotedValues(this string value, char delimiter) 
        {
            // Each match is a run of quoted sections or non-delimiter characters, so a,"b,c",d
            // split on ',' gives a, "b,c" and d, with the quotes kept. Items are trimmed, and
            // blank ones are dropped.
            Regex regexSplitter = new Regex(string.Format("(\"[^\"]*\"|[^{0}])+", delimiter));
            return (
                from Match match in regexSplitter.Matches(value) 
                select match.Value.Trim() into item
                where !string.IsNullOrWhiteSpace(item)
                select item).ToArray();
        }

        public static string[] SplitWhilePreservingSimpleQuotedValues(this string value, char delimiter)
        {
            // Same as above, but with single quotes: a,'b,c' gives a and 'b,c'.
            Regex regexSplitter = new Regex(string.Format(@"('[^']*'|[^{0}])+", delimiter));
            return (
                from Match match in regexSplitter.Matches(value)
                select match.Value.Trim() into item
                where !string.IsNullOrWhiteSpace(item)
                select item).ToArray();
        }


        /// <summary>
        /// Cuts the text to at most maxLength characters.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        public static string GetExactMatchQuery(string field, string value)
        {
            // Backslashes are doubled and quotes escaped, so level with a\b gives level=a\\b.
            value = (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            // An empty value, or one with a space or '=', is quoted.
            if (value == string.Empty || value.Contains(' ') || value.Contains("="))
            {
                // For example, level with the value a b gives level="a b".
                value = string.Format("\"{0}\"", value);
            }

            return string.Format("{0}={1}", field, value);
        }

        public static string GetDisplayValue(string paramValue)
        {
            if (paramValue == null)
            {
                return "Null";
            }
            if (paramValue == string.Empty)
            {
                return "Empty";
            }
            // Whitespace around a newline collapses to a single newline, and runs of tabs or
            // spaces collapse to one space; "a \n  b\t\tc" becomes "a\nb c".
            return Regex.Replace(Regex.Replace(paramValue, @"\s+\n{1}\s+", "\n"), @"[\t ]+", " ");
        }

        public static string GetDisplayValue(object paramValue)
        {
            if (paramValue == null)
            {
                // Unlike the string overload, a null object gives an empty string rather than
                // "Null".
                return string.Empty;
            }

            return GetDisplayValue(paramValue.ToString());
        }
    }
}
