using System;
using System.Data;
using System.Linq;
using EventEngines;
using EvtBaseLibrary;

namespace LoadLogs
{
    /// <summary>
    /// Loads a folder of W3C logs into an EventEngine and prints one line per event:
    /// LoadLogs folder [--reverse-dns] [--logparser]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var folder = args.FirstOrDefault(a => !a.StartsWith("--"));
            if (folder == null)
            {
                Console.Error.WriteLine("usage: LoadLogs folder [--reverse-dns] [--logparser]");
                return 1;
            }
            var engine = new EventEngine();
            var loader = new LoadIISLogs(engine, null);
            loader.Settings.LogFolder = folder;
            loader.Settings.ClientIpReverseDns = args.Contains("--reverse-dns");
            if (args.Contains("--logparser"))
                loader.GetRecords(folder);
            else
                loader.GetRecordsEx();

            foreach (DataRow row in engine.Table.Rows)
            {
                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1} {2} {3} {4} {5}", row["EventTime"], row["EventId"], Field(row, "cs-method"),
                    LoadIISLogs.GetUri((LogDataRow)row), Field(row, "c-ip"), Field(row, "c-dns"));
            }
            Console.WriteLine("{0} events", engine.Table.Rows.Count);
            return 0;
        }

        static object Field(DataRow row, string name)
        {
            return row.Table.Columns.Contains(name) ? row[name] : null;
        }
    }
}
