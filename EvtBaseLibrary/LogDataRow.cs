/*
 * Adapts a DataTable row to the ILogRow and IBaseEvent contracts, so code written against those
 * interfaces can read rows of a DataTable. Name and index lookups go through the owning table's
 * column collection. The event time is read from a column whose index is fixed when the row is
 * built.
 */
using System;
using System.Data;

namespace EvtBaseLibrary
{
    public class LogDataRow : DataRow, IBaseEvent
    {
        #region Members
        private int _EventTimeColumnIndex;
        #endregion

        #region Constructors
        /// <summary>
        /// DataTable creates its rows through a DataRowBuilder, so this constructor is internal and
        /// whoever builds the row must also supply the time column index.
        /// </summary>
        internal LogDataRow(DataRowBuilder builder, int eventTimeColumnIndex) : base(builder)
        {
            _EventTimeColumnIndex = eventTimeColumnIndex;
        }
        #endregion

        #region IBaseEvent Members

        public DateTime EventTime
        {
            // The cast throws if the cell holds DBNull or anything other than a DateTime.
            get { return (DateTime)this[_EventTimeColumnIndex]; }
            set { this[_EventTimeColumnIndex] = value; }
        }
        #endregion

        #region ILogRow Members

        public int FieldCount
        {
            get { return Table.Columns.Count; }
        }

        public bool TryGetParamValue(string paramName, out object value)
        {
            value = null;
            // IndexOf returns -1 for an unknown name instead of throwing, and that is how a
            // missing column becomes a false result with value null.
            var colIndex = Table.Columns.IndexOf(paramName);
            if (colIndex < 0)
                return false;
            value = this[colIndex];
            return true;
        }

        public string GetFieldName(int columnIndex)
        {
            return Table.Columns[columnIndex].ColumnName;
        }

        public object GetValue(int columnIndex)
        {
            return this[columnIndex];
        }

        /// <summary>
        /// Both explicit indexers forward to DataRow's own indexers, which throw for an unknown
        /// column, unlike TryGetParamValue.
        /// </summary>
        object ILogRow.this[int columnIndex]
        {
            get
            {
                return this[columnIndex];
            }
            set
            {
                this[columnIndex] = value;
            }
        }

        object ILogRow.this[string columnName]
        {
            get
            {
                return this[columnName];
            }
            set
            {
                this[columnName] = value;
            }
        }
        #endregion
    }
}
