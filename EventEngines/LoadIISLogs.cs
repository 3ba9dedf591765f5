using EvtBaseLibrary;
using MSUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using UAParser;

namespace EventEngines
{
    public class LoadIISLogs : LoadIISLogsBase
    {
        private EventEngine _EventEngine;

        /// <summary>
        /// reverseDnsList is not used here. Reverse DNS is set up with 50 and the engine and
        /// preloaded with null.
        /// </summary>
        public LoadIISLogs(EventEngine engine, List<string> reverseDnsList)
        {
            _EventEngine = engine;
            _ReverseDnsEngine = new ReverseDnsLucene(50, engine);
            _ReverseDnsEngine.LoadIpToHostName(null);
            this.Settings = new LoadIISLogsSettings();

        }
        public static string GetHttpEventDescription(ILogRow row)
        {
            if (row == null)
                return string.Empty;
            var uri = GetUri(row);
            object refObj;
            row.TryGetParamValue("cs(Referer)", out refObj);
            var description = string.Format("URL: {0}\nReferer: {1}\nIp: {2}\nUser agent: {3}", uri, refObj, GetValue(row, "c-ip"), GetValue(row, "cs(User-Agent)"));
            return description;
        }
        /// <summary>
        /// Return the complete URI from the record
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public static string GetUri(ILogRow row)
        {
            var stem = GetValue(row, "cs-uri-stem") as string;
            var query = GetValue(row, "cs-uri-query") as string;
            object csHost;
            row.TryGetParamValue(HostNameField, out csHost);
            var hostName = csHost as string;
            var port = Convert.ToString(GetValue(row, "s-port"));

            var protocol = "http";
            if (port == "443")
            {
                protocol = "https";
            }

            string uri;
            if (!string.IsNullOrWhiteSpace(hostName))
            {
                uri = string.Format("{0}://{1}{2}", protocol, csHost, stem);
            }
            else
            {
                uri = stem;
            }

            if (!string.IsNullOrWhiteSpace(query))
            {
                uri = string.Format("{0}?{1}", uri, query);
            }

            return uri;
        }

        protected override IBaseEvent GetNewLogRow()
        {
            return new WinEvent();
        }

        /// <summary>
        /// Rows already typed as WinEvent become the event itself, and any other row is copied into
        /// a new WinEvent. The result goes either through reverse DNS or straight to the engine.
        /// </summary>
        public override void Proceed(ILogRow row, List<string> paramNames)
        {
            var evt = row as WinEvent;
            if (evt == null)
            {
                evt = new WinEvent();
                evt.SetParamNames(new List<string>());
            }

            evt.LogName = "IISLogs";
            evt.Source = "Web server";
            evt.RecordNumber = _LastId++;
            object statusCode;
            // seems that in IIS >= v7.0 all status codes are sent due to the custom field sc-status,sc-substatus
            // lets check the msdn: http://support.microsoft.com/kb/943891
            statusCode = row["sc-status"];
            // sc-status must be a boxed uint, or this unbox throws.
            evt.EventId = (int)(uint)statusCode;

            // to mark as warning events with status code over 3xx
            if (evt.EventId < 400)
            {
                evt.EventType = EventLevel.Information;
            }
            else
            {
                evt.EventType = EventLevel.Warning;
            }
            evt.Category = "Web";

            if (!FillEvent(row, paramNames, evt))
            {
                return;
            }

            evt.Description = GetHttpEventDescription(row);
            // without this xml error will be raised!!!! 
            evt.Description = evt.Description.Replace("&", "&amp;").Replace(">", "&gt;").Replace("<", "&lt;").Replace("’", "&apos;").Replace("'", "&apos;").Replace("\"", "&quot;");

            if (Settings.ClientIpReverseDns)
            {
                _ReverseDnsEngine.ProceedEvent(evt);
            }
            else
            {
                _EventEngine.ProceedEvent(evt);
            }
        }


        /// <summary>
        /// Returns true if this column should be excluded both in the DB table and the Lucene Index
        /// Because there is already another field with the same information
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        protected bool IsColumnExcluded(string columnName)
        {
            var colName = columnName.ToLower();
            if (colName == "id" || colName == "date" || colName == "time")
                return true;
            return false;
        }



    }
}
