/*
 * Receives a log scan's start per computer, its progress states and its finishing exception.
 */
using System;

using Common;

namespace EventEngines
{
    public interface IScanLogsProgress
    {
        void OnProgress(ScanComputerLogsState progressState);
        void OnScanStart(string computerName);
        void OnScanFinished(Exception ex);
    }
}
