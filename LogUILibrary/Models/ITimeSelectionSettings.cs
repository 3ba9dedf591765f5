/*
 * Declares the contract for time-range settings, the filter modes those settings choose between,
 * and the window states used by DefaultWindowState.
 */
using System;

namespace LogUILibrary.Models
{
    public interface ITimeSelectionSettings
    {
        TimeSelectionModes TimeSelectionMode { get; set; }
        DateTime From { get; set; }
        DateTime To { get; set; }
        TimeSpan TimeLength { get; set; }
    }
    public enum TimeSelectionModes
    {
        NoFilter,
        From,
        FromTo,
        SinceTimePeriod,
        FromTimePeriod
    }
    public enum WindowStateEx
    {
        /// <summary>
        /// Default marks a state not yet resolved; DefaultWindowState turns it into Maximized or
        /// Normal from IsMaximized.
        /// </summary>
        Default,
        Minimized,
        Maximized,
        Normal
    }
}
