using System;
using MSUtil;
using EvtBaseLibrary;

namespace EventEngines
{
    /// <summary>
    /// One Log Parser record read as a row: columns by index or by name, ignoring case. The
    /// integer fields that LoadIISLogsBase parses as uint come back as uint here too.
    /// </summary>
    public class IisRecord : LogRow
    {
        #region Members
        private readonly ILogRecord _Record;
        private readonly ILogRecordset _RecordSet;
        #endregion

        public IisRecord(ILogRecord record, ILogRecordset recordSet)
        {
            _Record = record;
            _RecordSet = recordSet;
        }

        int GetColumnIndex(string columnName)
        {
            for (int i = 0; i < FieldCount; i++)
            {
                if (string.Equals(_RecordSet.getColumnName(i), columnName, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        #region LogRow Members
        public override object this[int columnIndex]
        {
            get { return GetValue(columnIndex); }
            set { throw new NotSupportedException(); }
        }

        public override object this[string columnName]
        {
            get
            {
                var columnIndex = GetColumnIndex(columnName);
                if (columnIndex < 0)
                    throw new ArgumentException(string.Format("Column {0} does not exist", columnName));
                return GetValue(columnIndex);
            }
            set { throw new NotSupportedException(); }
        }

        public override bool TryGetParamValue(string paramName, out object value)
        {
            var columnIndex = GetColumnIndex(paramName);
            value = columnIndex < 0 ? null : GetValue(columnIndex);
            return columnIndex >= 0;
        }

        public override int FieldCount
        {
            get { return _RecordSet.getColumnCount(); }
        }

        public override string GetFieldName(int columnIndex)
        {
            return _RecordSet.getColumnName(columnIndex);
        }

        public override object GetValue(int columnIndex)
        {
            var value = _Record.getValue(columnIndex);
            if (value is int && LoadIISLogsBase.IsFieldInteger(GetFieldName(columnIndex)))
                return (uint)(int)value;
            return value;
        }
        #endregion
    }
}
