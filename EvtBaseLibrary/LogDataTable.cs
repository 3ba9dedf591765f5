/*
 * A DataTable whose new rows are LogDataRow objects, each given the index of the "EventTime"
 * column.
 */
using System;
using System.Data;

namespace EvtBaseLibrary
{
    public class LogDataTable : DataTable
    {
        protected override Type GetRowType()
        {
            return typeof(LogDataRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new LogDataRow(builder, EventTimeColumnIndex);
        }

        int EventTimeColumnIndex
        {
            get
            {
                // The index is looked up once and cached; -1 means not yet found. Because IndexOf
                // also returns -1 when there is no such column, the lookup then repeats on each
                // new row.
                if (_EventTimeColumnIndex == -1)
                {
                    _EventTimeColumnIndex = Columns.IndexOf("EventTime");
                }
                return _EventTimeColumnIndex;
            }
        }
        private int _EventTimeColumnIndex = -1;

    }
}
