/*
 * Holds the first and last event times and numbers of a log.
 */
using System;

namespace EvtBaseLibrary
{
    public class FirstLastInfo
    {
        public FirstLastInfo()
        {
            // The extreme starting values put the initial last time before any real time, and the
            // initial first time after it.
            LastEventTime = DateTime.MinValue;
            FirstEventTime = DateTime.MaxValue;
        }

        public DateTime LastEventTime { get; set; }
        public long LastEventNumber { get; set; }
        public DateTime FirstEventTime { get; set; }
        public long FirstEventNumber { get; set; }
    }
}
