/*
 * Presents one DataRow as an event by overriding BaseEvent's accessors so they go to the row. The
 * indexers, TryGetParamValue and EventTime read and write the row itself, while Params and
 * GetFields return copies, and ParamNames is the list passed in. That list is meant to come from
 * GetParamNames on the same table, so names line up with columns by position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EvtBaseLibrary
{
    public class DataRowEvent : BaseEvent
    {
        /// <summary>
        /// Held by reference, so writes through the indexers and EventTime change this row inside
        /// its table.
        /// </summary>
        readonly DataRow _Row;

        /// <summary>
        /// The parameter names of this event's table, in its column order.
        /// </summary>
        List<string> _ParamNames;
        DataRowItemList _ItemList;

        /// <summary>
        /// The implicit base constructor still runs, so the inherited store holds an EventTime
        /// wrapper; members not overridden here, such as FieldCount, read that store rather than
        /// the row.
        /// </summary>
        public DataRowEvent(DataRow row, List<string> paramNames)
        {
            _Row = row;
            // The item list copies ItemArray once, so writes through Params do not reach the
            // DataRow.
            _ItemList = new DataRowItemList(row);
            _ParamNames = paramNames;
        }

        public override object this[int columnIndex]
        {
            get { return _Row[columnIndex]; }
            set { _Row[columnIndex] = value; }
        }

        public override object this[string columnName]
        {
            get { return _Row[columnName]; }
            set { _Row[columnName] = value; }
        }

        public override bool TryGetParamValue(string paramName, out object value)
        {
            // Checks the column first, so a missing name returns false instead of the
            // ArgumentException the DataRow indexer raises.
            if (_Row.Table.Columns.Contains(paramName))
            {
                value = _Row[paramName];
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Lists column names in column order, which the positional pairing in GetFields depends
        /// on.
        /// </summary>
        public static List<string> GetParamNames(DataTable dataTable)
        {
            List<string> paramNames = new List<string>();
            foreach (DataColumn column in dataTable.Columns) 
            {
                paramNames.Add(column.ColumnName);
            }
            return paramNames;
        }

        public override IList<string> ParamNames {
            get { return _ParamNames; }
        }

        public override IParamList Params
        {
            get { return _ItemList; }
        }

        public override DateTime EventTime
        {
            get
            {
                // The table needs an EventTime column holding a DateTime; a DBNull value fails the
                // cast.
                return (DateTime)_Row["EventTime"];
            }
            set
            {
                _Row["EventTime"] = value;
            }
        }

        public override ICollection<ObjectWrapper> GetFields()
        {
            ObjectWrapper[] paramList = new ObjectWrapper[_ParamNames.Count];
            for (int i = 0; i < _ParamNames.Count; i++)
            {
                // Pairs names with row columns by position, so paramNames must follow the table's
                // column order.
                paramList[i] = new ObjectWrapperImpl(_ParamNames[i], _Row[i]);
            }
            return paramList;
        }

        public DataRow Row
        {
            get { return _Row; }
        }


    }

    class DataRowItemList : IParamList
    {
        List<object> _ItemList;

        public DataRowItemList(DataRow row)
        {
            // The list is built from the row's values once, so it is detached from the row and
            // later row changes do not show here.
            _ItemList = row.ItemArray.ToList();
        }

        public object this[int index]
        {
            get { return _ItemList[index]; }
            set { _ItemList[index] = value; }
        }

        public int Count
        {
            get { return _ItemList.Count; }
        }

        public System.Collections.Generic.IEnumerator<object> GetEnumerator()
        {
            return _ItemList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _ItemList.GetEnumerator();
        }
    }
}
