/*
 * Holds a log channel's name, event count, first and last event details, and the computer it
 * belongs to.
 */
using System;

namespace EvtBaseLibrary
{
    public class ChannelInfo
    {
        public string Name;
        public string ComputerName;
        public int EventCount;
        public FirstLastInfo LogInfo;

        public ChannelInfo(string name, int eventCount, FirstLastInfo logInfo, string computerName = null)
        {
            Name = name;
            EventCount = eventCount;
            LogInfo = logInfo;
            // A null computer name falls back to the local machine name.
            ComputerName = computerName != null ? computerName : Environment.MachineName;
        }
    }
}
