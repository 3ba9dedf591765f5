/*
 * A filter that either tests rows in memory or turns itself into query text through a given
 * QueryBuilder.
 */
namespace EvtBaseLibrary
{
    public interface IRowFilter
    {
        bool FilterRow(ILogRow row);

        string GetQuery(QueryBuilder queryBuilder);
    }
}
