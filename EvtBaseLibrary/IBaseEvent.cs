/*
 * Adds a settable event timestamp to the generic log-row contract.
 */
using System;

namespace EvtBaseLibrary
{
    public interface IBaseEvent : ILogRow
    {
        DateTime EventTime { get; set; }
    }
}
