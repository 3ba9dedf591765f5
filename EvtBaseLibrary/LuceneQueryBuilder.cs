/*
 * Builds query text in a field=value syntax where writing two terms side by side means AND, OR is
 * written out, and a leading minus negates a term.
 */
using System;
using System.Linq;

namespace EvtBaseLibrary
{
    public class LuceneQueryBuilder : QueryBuilder
    {
        #region Overrides
        /// <summary>
        /// Example: And on "a=1" and "b=2" gives "a=1 b=2"; Or gives "a=1 OR b=2".
        /// </summary>
        public override string CombineQueries(string query1, string query2, BooleanOperator booleanOperator)
        {
            return string.Format("{0}{2} {1}",
                query1,
                query2,
                booleanOperator == BooleanOperator.And ? string.Empty : " OR");
        }

        public override string GetExactMatchQuery(string field, string value)
        {
            // Backslashes are doubled and quotes escaped before the quoting step, so the quotes
            // that are added are never escaped.
            value = (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
            // Empty values and values containing a space or an equals sign are quoted so they stay
            // one term; for example field User with value a b gives User="a b".
            if (value == string.Empty || value.Contains(" ") || value.Contains("="))
                value = string.Format("\"{0}\"", value);
            return string.Format("{0}={1}", field, value);
        }

        public override string NegateQuery(string query)
        {
            return "-" + query;
        }
        #endregion
    }
}
