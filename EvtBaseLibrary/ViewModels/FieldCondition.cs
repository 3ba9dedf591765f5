using System;

namespace EvtBaseLibrary.ViewModels
{
    public enum ComparisonOperator
    {
        Equal,
        Different,
        Greater,
        Lower,
        GreaterAndEqual,
        LowerAndEqual
    }

    /// <summary>
    /// A single field condition that can be checked against a row in memory or turned into a query
    /// string.
    /// </summary>
    public class FieldCondition : FieldValue, IRowFilter
    {
        #region Properties
        public ComparisonOperator Operator { get; set; }
        public bool RemoveCondition { get; set; }
        #endregion

        #region IRowFilter Members

        /// <summary>
        /// Only the value is compared here; Operator is not applied in this method. A missing
        /// column rejects the row, and "Null" or a null value matches only null or DBNull values.
        /// </summary>
        public bool FilterRow(ILogRow row)
        {
            object paramValue;
            if (!row.TryGetParamValue(FieldName, out paramValue))
                return false;
            if (Value == null || Value.ToString() == "Null")
                return paramValue == null || paramValue is DBNull;
            // The comparison ignores case and uses the string form of the value, so 5 and "5" are
            // equal.
            if (paramValue.ToString().ToLower() != ToStringValue.ToLower())
                return false;

            return true;
        }

        /// <summary>
        /// Only equality and its negation are emitted. Greater, Lower and the other operators
        /// produce the same result as Equal.
        /// </summary>
        public string GetQuery(QueryBuilder queryBuilder)
        {
            var query = queryBuilder.GetExactMatchQuery(FieldName, ToStringValue);
            if (Operator == ComparisonOperator.Different)
                query = queryBuilder.NegateQuery(query);
            return query;
        }
        #endregion
    }
}
