namespace EvtBaseLibrary
{
    /// <summary>
    /// Base for a simple log (text file, dump file, registry file...)
    /// </summary>
    public abstract class LogSourceBase
    {
        /// <summary>
        /// Arguments are the current log name, the position within that log, the size of that log,
        /// and running totals across all logs.
        /// </summary>
        public delegate void ProgressNotification(string logName, int currentEvent, int eventsInLog, int totalScanned, int totalEvents);
        public event ProgressNotification OnProgress;

        protected void NotifyProgress(string logName, int currentEvent, int eventsInLog, int totalScanned, int totalEvents)
        {
            // Without this check, raising the event with no subscriber would throw a
            // NullReferenceException.
            if (OnProgress != null)
                OnProgress(logName, currentEvent, eventsInLog, totalScanned, totalEvents);
        }
    }
}
