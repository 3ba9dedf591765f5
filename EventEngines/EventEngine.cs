using System;
using System.Collections.Generic;
using EvtBaseLibrary;

namespace EventEngines
{
    /// <summary>
    /// Stores each event as one row of a LogDataTable, adding a column the first time a field
    /// name appears, and keeps the first and last event of each computer and log. Events may come
    /// from several threads at once.
    /// </summary>
    public class EventEngine : IEventEngine
    {
        #region Members
        private readonly LogDataTable _Table = new LogDataTable();
        private readonly Dictionary<string, FirstLastInfo> _FirstLastInfos = new Dictionary<string, FirstLastInfo>();
        #endregion

        public EventEngine()
        {
            _Table.Columns.Add("EventTime", typeof(DateTime));
        }

        #region Properties
        public LogDataTable Table
        {
            get { return _Table; }
        }

        public Exception FatalException { get; private set; }
        #endregion

        #region IEventEngine Members
        public void ProceedEvent(WinEvent winEvent)
        {
            lock (_Table)
            {
                try
                {
                    var row = _Table.NewRow();
                    foreach (var field in winEvent.GetFields())
                    {
                        if (field.Value == null)
                            continue;
                        // A column takes the type of the first value seen; enums are kept as text.
                        var value = field.Value is Enum ? field.Value.ToString() : field.Value;
                        if (!_Table.Columns.Contains(field.FieldName))
                            _Table.Columns.Add(field.FieldName, value.GetType());
                        row[field.FieldName] = value;
                    }
                    _Table.Rows.Add(row);
                    UpdateFirstLastInfo(winEvent);
                }
                catch (Exception ex)
                {
                    FatalException = ex;
                    throw;
                }
            }
        }

        public FirstLastInfo GetFirstLastEventsInfo(string computerName, string logName)
        {
            lock (_Table)
            {
                FirstLastInfo firstLastInfo;
                _FirstLastInfos.TryGetValue(GetKey(computerName, logName), out firstLastInfo);
                return firstLastInfo;
            }
        }

        public void SetFirstLastEventsInfo(string computerName, string logName, FirstLastInfo firstLastInfo)
        {
            lock (_Table)
            {
                _FirstLastInfos[GetKey(computerName, logName)] = firstLastInfo;
            }
        }
        #endregion

        static string GetKey(string computerName, string logName)
        {
            return string.Format("{0}\\{1}", computerName, logName);
        }

        private void UpdateFirstLastInfo(WinEvent winEvent)
        {
            var key = GetKey(winEvent.ComputerName, winEvent.LogName);
            FirstLastInfo firstLastInfo;
            if (!_FirstLastInfos.TryGetValue(key, out firstLastInfo))
            {
                _FirstLastInfos[key] = firstLastInfo = new FirstLastInfo();
            }
            if (winEvent.EventTime < firstLastInfo.FirstEventTime)
            {
                firstLastInfo.FirstEventTime = winEvent.EventTime;
                firstLastInfo.FirstEventNumber = winEvent.RecordNumber;
            }
            if (winEvent.EventTime >= firstLastInfo.LastEventTime)
            {
                firstLastInfo.LastEventTime = winEvent.EventTime;
                firstLastInfo.LastEventNumber = winEvent.RecordNumber;
            }
        }
    }
}
