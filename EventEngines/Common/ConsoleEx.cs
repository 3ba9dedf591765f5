/*
 * Writes formatted console lines under one shared lock, so lines from different threads do not
 * interleave, and swallows any exception from formatting or writing.
 */
using System;

namespace Common
{
    public static class ConsoleEx
    {
        private static object _ConsoleLock = new object();

        public static void WriteLine(ConsoleColor color, string format, params object[] arg)
        {
            lock (_ConsoleLock)
            {
                // The old colour is restored even when the write fails, and the lock keeps other
                // threads from writing in the temporary colour.
                ConsoleColor save = Console.ForegroundColor;
                Console.ForegroundColor = color;
                try
                {
                    Console.WriteLine(format, arg);
                }
                catch { }
                Console.ForegroundColor = save;
            }
        }
        public static void WriteLine(string format, params object[] arg)
        {
            lock (_ConsoleLock)
            {
                try
                {
                    Console.WriteLine(format, arg);
                }
                catch { }
            }
        }
    }
}
