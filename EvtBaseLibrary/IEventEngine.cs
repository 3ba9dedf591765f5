/*
 * Processes events one by one, exposes a fatal exception, and keeps first/last info per computer
 * and log.
 */
using System;
namespace EvtBaseLibrary
{
    public interface IEventEngine
    {
        void ProceedEvent(WinEvent winEvent);

        Exception FatalException { get; }

        FirstLastInfo GetFirstLastEventsInfo(string computerName, string logName);

        void SetFirstLastEventsInfo(string computerName, string logName, FirstLastInfo firstLastInfo);
    }
}
