/*
 * Joins two row filters with a boolean operator, both for testing rows in memory and for building
 * an equivalent query string through a QueryBuilder.
 */
namespace EvtBaseLibrary
{
    public class BooleanRowFilter : IRowFilter
    {
        private IRowFilter _RowFilter1;
        private IRowFilter _RowFilter2;
        private BooleanOperator _Operator;

        public BooleanRowFilter(IRowFilter rowFilter1, IRowFilter rowFilter2, BooleanOperator booleanOperator)
        {
            _RowFilter1 = rowFilter1;
            _RowFilter2 = rowFilter2;
            _Operator = booleanOperator;
        }

        #region IRowFilter Members

        public bool FilterRow(ILogRow row)
        {
            // Any operator other than And is handled as Or.
            if (_Operator == BooleanOperator.And)
            {
                // && and || short-circuit, so the second filter is not evaluated once the first
                // settles the result.
                return _RowFilter1.FilterRow(row) && _RowFilter2.FilterRow(row);
            }
            else
            {
                return  _RowFilter1.FilterRow(row) || _RowFilter2.FilterRow(row);
            }
        }

        public string GetQuery(QueryBuilder queryBuilder)
        {
            // Both subqueries are built first, then joined by the QueryBuilder using the same
            // operator.
            return queryBuilder.CombineQueries(_RowFilter1.GetQuery(queryBuilder), _RowFilter2.GetQuery(queryBuilder), _Operator);
        }

        #endregion
    }
}
