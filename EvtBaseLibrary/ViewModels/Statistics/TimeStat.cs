/*
 * Pairs a point in time with an integer stat that starts at zero.
 */
using System;

namespace EvtBaseLibrary.ViewModels.Statistics
{
    public class TimeStat
    {
        public TimeStat()
        {
            Stat = 0;
        }

        public DateTime Time { get; set; }

        public int Stat { get; set; }
    }
}
