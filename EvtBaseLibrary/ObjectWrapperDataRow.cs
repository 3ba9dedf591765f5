/*
 * Exposes one cell of a LogDataRow, chosen by column index, as an ObjectWrapper whose name and
 * value read and write straight through to the row and its table.
 */
namespace EvtBaseLibrary
{
    public class ObjectWrapperDataRow : ObjectWrapper
    {
        #region members
        int _ColumnIndex;
        LogDataRow _LogDataRow;
        #endregion

        public ObjectWrapperDataRow(int iColumn, LogDataRow logDataRow)
        {
            _LogDataRow = logDataRow;
            _ColumnIndex = iColumn;
        }

        #region Overrides
        public override string FieldName
        {
            get
            {
                return _LogDataRow.Table.Columns[_ColumnIndex].ColumnName;
            }
            set
            {
                // This renames the column in the shared table, so every row of that table sees the
                // new name.
                _LogDataRow.Table.Columns[_ColumnIndex].ColumnName = value;
            }
        }

        public override object Value
        {
            get
            {
                return _LogDataRow[_ColumnIndex];
            }
            set
            {
                // Writes go directly into the DataRow cell.
                _LogDataRow[_ColumnIndex] = value;
            }
        }
        #endregion
    }
}
