/*
 * Abstract builder of filter query text; filters compose exact matches, negation and AND/OR
 * combination through its three methods.
 */
namespace EvtBaseLibrary
{
    public enum BooleanOperator
    {
        And,
        Or
    }

    public abstract class QueryBuilder
    {
        #region Abstracts
        public abstract string GetExactMatchQuery(string field, string value);

        public abstract string NegateQuery(string query);

        public abstract string CombineQueries(string query1, string query2, BooleanOperator booleanOperator);
        #endregion
    }
}
