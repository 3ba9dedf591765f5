using System;
using System.IO;

namespace HttpLogBrowser.Tests
{
    /// <summary>
    /// Folders and W3C log files that the tests write.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "HttpLogBrowserTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public const string Fields = "#Fields: date time s-ip cs-method cs-uri-stem cs-uri-query s-port cs-username c-ip cs(User-Agent) cs(Cookie) cs(Referer) sc-status sc-substatus sc-win32-status time-taken";

        /// <summary>
        /// One W3C row of the Fields above; "-" stands for an empty value.
        /// </summary>
        public static string Row(string dateTime, string stem, string query = "-", int status = 200, string userAgent = "-", string cookie = "-", string referer = "-", string ip = "10.0.0.1", int timeTaken = 15)
        {
            return string.Format("{0} 10.0.0.9 GET {1} {2} 80 - {3} {4} {5} {6} {7} 0 0 {8}", dateTime, stem, query, ip, userAgent, cookie, referer, status, timeTaken);
        }

        public static string WriteLog(string folder, string name, params string[] rows)
        {
            var file = Path.Combine(folder, name);
            File.WriteAllLines(file, new[] { "#Software: Microsoft Internet Information Services 10.0", "#Version: 1.0", Fields });
            File.AppendAllLines(file, rows);
            return file;
        }
    }
}
