/*
 * Matches a field name and value against parsed search terms. FilterElement parses one term at
 * construction, written as field=value, field:value or a bare value, optionally with a
 * parenthesised list, and its Test compares without regard to case. FilterAnd and FilterOr combine
 * child filters and pass the same pair to each.
 */
using System;
using System.Collections.Generic;

namespace EvtBaseLibrary
{
    public abstract class FilterBase
    {
        public abstract bool Test(string field, string value);

    }

    public class FilterAnd : FilterBase
    {
        List<FilterBase> Filters { get; set; }


        public override bool Test(string field, string value)
        {
            foreach (var filter in Filters)
            {
                // Stops at the first failing child; an empty list passes.
                if (!filter.Test(field, value))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class FilterOr : FilterBase
    {
        List<FilterBase> Filters { get; set; }


        public override bool Test(string field, string value)
        {
            bool found = false;
            foreach (var filter in Filters)
            {
                // Stops at the first passing child; an empty list fails.
                if (filter.Test(field, value))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }
    }

    public class FilterElement : FilterBase
    {
        public FilterElement(string queryItem)
        {
            Parse(queryItem);
        }

        /// <summary>
        /// Compared as plain text in Test, with no wildcard handling there.
        /// </summary>
        public string Field { get; set; }

        public List<string> Values { get; set; }

        string Value { get; set; }

        /// <summary>
        /// True for a term split on '=', false for ':', and left false for a bare value; Test does
        /// not read it.
        /// </summary>
        public bool Exact { get; set; }

        /// <summary>
        /// Field and value compare case-insensitively; with a value list, any one match is enough.
        /// </summary>
        public override bool Test(string field, string value)
        {
            // ToLower uses the current culture, and both sides are lowered the same way before
            // comparing.
            if (Field.ToLower() != field.ToLower())
            {
                return false;
            }

            if (Values != null)
            {
                bool found = false;
                foreach (var item in Values)
                {
                    if (value.ToLower() == item.ToLower())
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            else
            {
                if (Value.ToLower() != value.ToLower())
                {
                    return false;
                }
            }

            return true;
        }

        private string ParseValue(string value)
        {
            string result = value;
            // Strips one pair of surrounding double quotes without undoing escapes, so a quoted a
            // b becomes a b.
            if (value.StartsWith("\"") && value.EndsWith("\""))
            {
                result = value.Substring(1, value.Length - 2);
            }
            return result;
        }


        /// <summary>
        /// A value wrapped in parentheses is split on commas; a list of two or more becomes Values,
        /// a single item, or a value without parentheses, becomes Value.
        /// </summary>
        private void ParseValueExpression(string valueExpression)
        {
            if (valueExpression.StartsWith("(") && valueExpression.EndsWith(")"))
            {
                valueExpression = valueExpression.Substring(1, valueExpression.Length - 2);
                // Example: (error,"warn") gives the items error and "warn", so Values becomes
                // error and warn; () gives no items, so Value is the empty string.
                var items = Ext.SplitWhilePreservingQuotedValues(valueExpression, ',');
                if (items.Length > 1)
                {
                    Value = null;
                    Values = new List<string>();
                    foreach (var item in items)
                    {
                        Values.Add(ParseValue(item));
                    }
                }
                else
                {
                    Value = ParseValue(valueExpression);
                    Values = null;
                }
            }
            else
            {
                Value = ParseValue(valueExpression);
            }
        }


        /// <summary>
        /// Splitting on '=' first means an exact term wins over ':'; more than one '=' outside
        /// quotes throws, and a term with neither uses field "*".
        /// </summary>
        void Parse(string queryTerm)
        {
            // A quoted '=' does not split: msg="a=b" yields msg and "a=b", then Value a=b. A
            // trailing '=', as in a=, leaves one item once blanks are dropped, so the term falls
            // through to Field "*" with Value a=.
            var items = Ext.SplitWhilePreservingQuotedValues(queryTerm, '=');

            if (items.Length == 2)
            {
                Field = items[0];
                ParseValueExpression(items[1]);
                Exact = true;
                return;
            }

            if (items.Length > 2)
            {
                throw new Exception("Invalid search expression");
            }

            // Example: msg:timeout gives Field msg and Value timeout.
            items = Ext.SplitWhilePreservingQuotedValues(queryTerm, ':');
            if (items.Length == 2)
            {
                Field = items[0];
                ParseValueExpression(items[1]);
                Exact = false;
                return;
            }

            Field = "*";
            ParseValueExpression(queryTerm);
        }
    }
}
