/*
 * Writes trace lines prefixed with a millisecond timestamp, the seconds since the first call, and
 * the seconds since the previous call. The start and previous times are static, so they are shared
 * by all callers.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Globalization;

namespace EvtBaseLibrary
{
    public static class TraceEx
    {
        static DateTime _StartTime = DateTime.MinValue;
        static DateTime _PreviousTime = DateTime.MinValue;
        private static string _FullPattern;

        private static string FullPattern
        {
            get
            {
                if (_FullPattern == null)
                {
                    // Takes the current culture's first general date/time pattern and inserts
                    // milliseconds after the seconds field, so H:mm:ss becomes H:mm:ss.fff; the
                    // result is cached, so later culture changes are not seen.
                    _FullPattern = DateTimeFormatInfo.CurrentInfo.GetAllDateTimePatterns('G')[0];
                    _FullPattern = Regex.Replace(_FullPattern, "(:ss|:s)", "$1.fff");
                }
                return _FullPattern;
            }
        }

        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }

        public static void WriteLine(string message)
        {
            // The first call starts both clocks, so its two elapsed values print as 00.00.
            if (_StartTime == DateTime.MinValue)
            {
                _StartTime = DateTime.Now;
                _PreviousTime = _StartTime;
            }
            var now = DateTime.Now;
            // Example: a call made 2.5 s after the start and 0.4 s after the previous call prints
            // 02.50 00.40 before the message.
            Trace.WriteLine(string.Format("{0} {1:00.00} {2:00.00} {3}", now.ToString(FullPattern), (now - _StartTime).TotalSeconds, (now - _PreviousTime).TotalSeconds, message));
            _PreviousTime = now;
        }

        public static void WriteLine(Exception ex)
        {
            WriteLine(ex.ToString());
        }
    }
}
