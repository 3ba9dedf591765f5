using System.Collections.Generic;

namespace EvtBaseLibrary.ViewModels.Statistics
{
    /// <summary>
    /// Contains statistics for a single field grouped by value.
    /// That is for example EventLog:
    /// SystemLog: 33,21%
    /// ApplicationLog: 42,10%
    /// SecurityLog: 24,6%
    /// </summary>
    public class RawFieldStat
    {
        public RawFieldStat()
        {
            ValueStats = new Dictionary<string, int>();
        }

        public string Field { get; set; }

        /// <summary>
        /// Total number of logged events
        /// </summary>
        public int Count { get; set; }



        /// <summary>
        /// Value dispersion must be calculated using Count property
        /// </summary>
        public Dictionary<string, int> ValueStats { get; set; }

        public override string ToString()
        {
            return Field;
        }
    }
}
