/*
 * Splits one regex match of a filter condition into read-only parts. The parts are an optional
 * leading parenthesis that may be negated, a negation, an identifier, an operator, a value, a
 * trailing parenthesis and an And/Or that joins it to the next condition. The caller's pattern
 * must put these in groups 1 to 7, in that order.
 */
using System;
using System.Text.RegularExpressions;

namespace HttpLogBrowser.ViewModels
{
    public class ConditionExpression
    {
        public enum CombinationOperatorTypes
        {
            None, And, Or
        }

        public ConditionExpression(Match match)
        {
            if (match.Groups[1].Value.Trim() == "NOT (")
            {
                IsParenthesisNegated = true;
                IsFrontParenthesis   = true;
            }
            else
            {
                IsFrontParenthesis = match.Groups[1].Value == "(";
            }

            IsNegated  = match.Groups[2].Value.Trim() == "NOT";
            Identifier = match.Groups[3].Value;
            Operator   = match.Groups[4].Value;
            Value      = match.Groups[5].Value;
            IsRearParenthesis = match.Groups[6].Value == ")";

            if (!String.IsNullOrWhiteSpace(match.Groups[7].Value))
            {
                // Parsing ignores case, so "and" and "OR" both match; any other non-blank text
                // makes Enum.Parse throw ArgumentException.
                CombinationOperator = (CombinationOperatorTypes)Enum.Parse(typeof(CombinationOperatorTypes), match.Groups[7].Value, true);
            }
            else
            {
                CombinationOperator = CombinationOperatorTypes.None;
            }
        }

        public bool IsParenthesisNegated { get; }
        public bool IsFrontParenthesis { get; }
        public bool IsRearParenthesis { get; }
        public bool IsNegated { get; }
        public string Identifier { get; }
        public string Operator { get; }
        public string Value { get; }
        public CombinationOperatorTypes CombinationOperator { get; }
    }
}
