namespace EventEngines
{
    /// <summary>
    /// Progress of a scan: the position in the current log and the running totals of all logs.
    /// </summary>
    public class ScanComputerLogsState
    {
        public string LogName { get; set; }
        public int CurrentEvent { get; set; }
        public int EventsInLog { get; set; }
        public long TotalScanned { get; set; }
        public long TotalEvents { get; set; }
    }
}
