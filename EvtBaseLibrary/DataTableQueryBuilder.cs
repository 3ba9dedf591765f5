using System;

namespace EvtBaseLibrary
{
    public class DataTableQueryBuilder : QueryBuilder
    {
        #region Overrides
        public override string CombineQueries(string query1, string query2, BooleanOperator booleanOperator)
        {
            // The output is meant for a DataTable filter expression. Each part is put in
            // parentheses, so a query narrowed after an added search keeps (A OR B) AND C.
            return string.Format("({0}) {2} ({1})",
                query1,
                query2,
                booleanOperator == BooleanOperator.And ? "AND" : "OR");
        }

        public override string GetExactMatchQuery(string field, string value)
        {
            // The literal string "Null" is treated like a null value, since statistics use it as
            // the marker for a missing value.
            if (value == null || value == "Null")
                return string.Format("[{0}] IS NULL", field);

            // Quotes are doubled to escape them, so O'Brien becomes [User]='O''Brien'.
            return string.Format("[{0}]='{1}'", field, value.Replace("'", "''"));
        }

        public override string NegateQuery(string query)
        {
            return "NOT " + query;
        }
        #endregion
    }
}
