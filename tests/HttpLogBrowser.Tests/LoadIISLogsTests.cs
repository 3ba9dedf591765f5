using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using EventEngines;
using EvtBaseLibrary;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class LoadIISLogsTests
    {
        static readonly string Yesterday = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
        const string Chrome = "Mozilla/5.0+(Windows+NT+10.0;+Win64;+x64)+AppleWebKit/537.36+(KHTML,+like+Gecko)+Chrome/120.0.0.0+Safari/537.36";

        class Progress : IProgressNotification, IScanLogsProgress
        {
            public readonly List<string> Stages = new List<string>();
            public readonly List<ScanComputerLogsState> States = new List<ScanComputerLogsState>();
            public void WriteStage(string stage) { Stages.Add(stage); }
            public int StagePosition { get; set; }
            public int CurrentTotalPercent { get; set; }
            public void OnProgress(ScanComputerLogsState progressState) { States.Add(progressState); }
            public void OnScanStart(string computerName) { }
            public void OnScanFinished(Exception ex) { }
        }

        static EventEngine Load(LoadIISLogsSettings settings, Progress progress = null)
        {
            var engine = new EventEngine();
            var loader = new LoadIISLogs(engine, null) { Settings = settings, LoadProgress = progress };
            if (progress != null)
                loader.ProgressNotification = progress;
            loader.GetRecordsEx();
            return engine;
        }

        static DataRow Row(EventEngine engine, string stem)
        {
            return engine.Table.Rows.Cast<DataRow>().Single(r => (string)r["cs-uri-stem"] == stem);
        }

        [Fact]
        public void EveryRowBecomesAnEventWithTheFieldsOfTheSettings()
        {
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "u_ex1.log",
                TestFiles.Row(Yesterday + " 10:00:00", "/index.php", "id=7&gclid=abc&X-ARR-LOG-ID=xyz&other=1", 200, Chrome,
                    "ASP.NET_SessionId=s1;+PHPSESSID=p1;+theme=dark", "https://www.google.com/search?q=log+browser", timeTaken: 1500),
                TestFiles.Row(Yesterday + " 10:00:01", "/style.css"),
                TestFiles.Row(Yesterday + " 10:00:02", "/ping", userAgent: "AlwaysOn"),
                TestFiles.Row(Yesterday + " 10:00:03", "/Microsoft-Server-ActiveSync/default.eas", "Cmd=Sync&DeviceId=D1&DeviceType=iPhone", 404,
                    referer: "https://googleads.g.doubleclick.net/pagead?kw=cheap+logs&url=https%3A%2F%2Fshop.example%2Fx"));
            var settings = new LoadIISLogsSettings
            {
                LogFolder = folder,
                HostName = "www.site.example",
                QueryParametersToExtract = new ObservableCollection<string> { "ID" },
                CookiesToExtract = new ObservableCollection<string> { "theme" },
            };

            var engine = Load(settings);

            Assert.Equal(2, engine.Table.Rows.Count);
            var page = Row(engine, "/index.php");
            var eventTime = DateTime.Parse(Yesterday + " 10:00:00").ToLocalTime();
            Assert.Equal(eventTime, page["EventTime"]);
            Assert.Equal(200, page["EventId"]);
            Assert.Equal("Information", page["EventType"]);
            Assert.Equal("IISLogs", page["LogName"]);
            Assert.Contains("URL: http://www.site.example/index.php?id=7&amp;other=1", (string)page["Description"]);
            Assert.Equal(0, page["RowNumber"]);
            Assert.Equal("7", page["ID"]);
            Assert.Equal("abc", page["gclid"]);
            Assert.Equal("xyz", page["X-ARR-LOG-ID"]);
            Assert.Equal("id=7&other=1", page["cs-uri-query"]);
            Assert.Equal("s1", page["ASPSessionId"]);
            Assert.Equal("p1", page["PHPSessionId"]);
            Assert.Equal("dark", page["theme"]);
            Assert.Equal("www.google.com", page["RefererSite"]);
            Assert.Equal("search", page["RefererPath"]);
            Assert.Equal("log browser", page["SearchKeyWords"]);
            Assert.Equal("Chrome", page["BrowserFamily"]);
            Assert.Equal("Windows", page["OSFamily"]);
            Assert.Equal(eventTime.AddMilliseconds(-1500).ToString(), page["StartTime"]);
            Assert.Equal("www.site.example", page["cs-host"]);

            var sync = Row(engine, "/Microsoft-Server-ActiveSync/default.eas");
            Assert.Equal(404, sync["EventId"]);
            Assert.Equal("Warning", sync["EventType"]);
            Assert.Equal(2, sync["RowNumber"]);
            Assert.Equal("D1", sync["ActiveSyncDeviceId"]);
            Assert.Equal("iPhone", sync["ActiveSyncDeviceType"]);
            Assert.Equal("Sync", sync["ActiveSyncCmd"]);
            Assert.Equal("cheap logs", sync["AdKeyWords"]);
            Assert.Equal("shop.example", sync["AdWebSite"]);
            Assert.Equal(DBNull.Value, sync["ASPSessionId"]);
        }

        [Fact]
        public void ChosenFilesAreReadAlone()
        {
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "a.log", TestFiles.Row(Yesterday + " 10:00:00", "/a"));
            var chosen = TestFiles.WriteLog(folder, "b.log", TestFiles.Row(Yesterday + " 11:00:00", "/b"));

            var engine = Load(new LoadIISLogsSettings { LogFolder = folder, WholeFolder = false, LogFiles = new ObservableCollection<string> { chosen } });

            Assert.Equal(new[] { "/b" }, engine.Table.Rows.Cast<DataRow>().Select(r => r["cs-uri-stem"]));
            var firstLast = engine.GetFirstLastEventsInfo(null, "IISLogs");
            Assert.Equal(firstLast.FirstEventTime, firstLast.LastEventTime);
            Assert.Equal(DateTime.Parse(Yesterday + " 11:00:00").ToLocalTime(), firstLast.LastEventTime);
        }

        [Fact]
        public void DateLimitTakesFilesNewestFirstUpToTheFirstOlderOne()
        {
            Func<int, string> daysAgo = days => DateTime.UtcNow.AddDays(-days).ToString("yyyy-MM-dd") + " 12:00:00";
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "old.log", TestFiles.Row(daysAgo(20), "/old"), "broken row");
            TestFiles.WriteLog(folder, "mid.log", TestFiles.Row(daysAgo(10), "/mid-old"), TestFiles.Row(daysAgo(3), "/mid-new"));
            TestFiles.WriteLog(folder, "new.log", TestFiles.Row(daysAgo(1), "/new"));

            var engine = Load(new LoadIISLogsSettings { LogFolder = folder, IsDateLimit = true, DaysToAnalyze = 5 });

            Assert.Equal(new[] { "/mid-new", "/new" }, engine.Table.Rows.Cast<DataRow>().Select(r => (string)r["cs-uri-stem"]).OrderBy(x => x));
        }

        [Fact]
        public void ProgressIsReportedPerFileAndRow()
        {
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "a.log", TestFiles.Row(Yesterday + " 10:00:00", "/a1"), TestFiles.Row(Yesterday + " 10:00:01", "/a2"));
            TestFiles.WriteLog(folder, "b.log", TestFiles.Row(Yesterday + " 11:00:00", "/b"));
            var progress = new Progress();

            Load(new LoadIISLogsSettings { LogFolder = folder }, progress);

            Assert.Equal(new[] { "b.log", "a.log", "" }, progress.Stages);
            Assert.Equal(2, progress.StagePosition);
            Assert.Equal(3, progress.States.Count);
            var last = progress.States.Last();
            Assert.Equal("a.log", last.LogName);
            Assert.Equal(last.EventsInLog, last.CurrentEvent);
            Assert.Equal(last.TotalEvents, last.TotalScanned);
        }

        [Fact]
        public void BrokenFilesEndWithTheirException()
        {
            var cases = new Dictionary<string, string[]>
            {
                { "Invalid W3C log file!", new[] { "2026-01-01 10:00:00 x" } },
                { "Invalid number of columns", new[] { TestFiles.Fields, "2026-01-01 10:00:00 x" } },
                { "The required Date or Time field is missing!", new[] { "#Fields: cs-uri-stem sc-status", "/a 200" } },
            };
            foreach (var pair in cases)
            {
                var folder = TestFiles.NewFolder();
                File.WriteAllLines(Path.Combine(folder, "broken.log"), pair.Value);
                Assert.Equal(pair.Key, Assert.Throws<Exception>(() => Load(new LoadIISLogsSettings { LogFolder = folder })).Message);
            }
        }

        [Fact]
        public void ReverseDnsNamesEveryClientBeforeTheLoadEnds()
        {
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "a.log", Enumerable.Range(0, 20).Select(i => TestFiles.Row(Yesterday + " 10:00:" + i.ToString("00"), "/p" + i, ip: "127.0.0.1")).ToArray());

            var engine = Load(new LoadIISLogsSettings { LogFolder = folder, ClientIpReverseDns = true });

            Assert.Equal(20, engine.Table.Rows.Count);
            var hostName = Dns.GetHostEntry(IPAddress.Loopback).HostName;
            Assert.All(engine.Table.Rows.Cast<DataRow>(), r => Assert.Equal(hostName, r["c-dns"]));
        }

        [Fact]
        public void LogParserQueryLeavesOutStaticFilesLoginAndAlwaysOn()
        {
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "u_ex1.log",
                TestFiles.Row("2026-01-01 10:00:00", "/index.php", "a=1", 200, Chrome),
                TestFiles.Row("2026-01-01 10:00:01", "/site.css"),
                TestFiles.Row("2026-01-01 10:00:02", "/blog/wp-login.php"),
                TestFiles.Row("2026-01-01 10:00:03", "/ping", userAgent: "AlwaysOn"),
                TestFiles.Row("2026-01-01 10:00:04", "/missing", status: 404, timeTaken: 20));
            var engine = new EventEngine();
            var loader = new LoadIISLogs(engine, null);

            loader.GetRecords(folder);

            Assert.Equal(new[] { "/index.php", "/missing" }, engine.Table.Rows.Cast<DataRow>().Select(r => r["cs-uri-stem"]));
            var missing = engine.Table.Rows[1];
            Assert.Equal(404, missing["EventId"]);
            Assert.Equal(new DateTime(2026, 1, 1, 10, 0, 4).ToLocalTime(), missing["EventTime"]);
            Assert.Equal((uint)20, missing["time-taken"]);
            Assert.Equal("Chrome", engine.Table.Rows[0]["BrowserFamily"]);
        }
    }
}
