using System;
using System.IO;
using System.Data;
using MSUtil;
using UAParser;
using System.Web;
using System.Collections.Generic;
using EvtBaseLibrary;
using System.Linq;

namespace EventEngines
{
    /// <summary>
    /// Base for loading W3C web server logs, either by reading the files directly or through a Log
    /// Parser query, and turning each row into an event passed to Proceed.
    /// </summary>
    public abstract class LoadIISLogsBase
    {
        private IProgressNotification _ProgressNotification = new IISProgressNotification();
        const int INT_MaxRecords = 2000000;
        /// <summary>
        /// A 32-bit process stops after INT_MaxRecords rows, checked once per file, so the count
        /// can pass the cap by up to one file's rows; a 64-bit process has no practical cap.
        /// </summary>
        private static int EffectiveMaxRecords = IntPtr.Size == 4 ? INT_MaxRecords : int.MaxValue;
        /// <summary>
        /// Placeholder {1} is the folder passed to GetRecords and {0} is its parent directory.
        /// Static files, one login path and requests whose user agent is AlwaysOn are filtered in
        /// the query itself.
        /// </summary>
        public const string DefaultQueryTemplate = "SELECT * FROM '{1}\\*.log'\r\nWHERE cs-uri-stem NOT LIKE '%.css' AND cs-uri-stem NOT LIKE '%.js' AND cs-uri-stem NOT LIKE '%.png' AND cs-uri-stem NOT LIKE '%.jpg' AND cs-uri-stem NOT LIKE '%.ico' AND cs-uri-stem NOT LIKE '%.svg' AND cs-uri-stem NOT LIKE '%.axd' AND cs-uri-stem NOT LIKE '%.gif' AND cs-uri-stem NOT LIKE '%.woff' AND cs-uri-stem NOT LIKE '%.woff2' AND cs-uri-stem NOT LIKE '%.ttf' AND cs-uri-stem NOT LIKE '%.eot' AND cs-uri-stem <> '/blog/wp-login.php' AND [cs(User-Agent)]<>'AlwaysOn'";

        /// <summary>
        /// Keyed by the lower-cased name, with the name as configured as the value, so lookups
        /// ignore case while events keep the configured spelling.
        /// </summary>
        private SortedList<string, string> _VariablesToExtract = new SortedList<string, string>();
        public SortedList<string, string> _CookiesToExtract = new SortedList<string, string>();
        /// <summary>
        /// Cache for UserAgents
        /// </summary>
        protected Dictionary<string, ClientInfo> _UaCache = new Dictionary<string, ClientInfo>();
        /// <summary>
        /// Parser for user agent
        /// </summary>
        protected static Parser _UaParser = Parser.GetDefault();

        /// <summary>
        /// Holds extensions without the dot, compared against the lower-cased extension of the last
        /// path segment.
        /// </summary>
        readonly SortedSet<string> _ExcludedExtensions = new SortedSet<string>();
        readonly SortedSet<string> _ExcludedUserAgents = new SortedSet<string>();

        /// <summary>
        /// Fields parsed as uint when read straight from a file. A value that does not parse is
        /// logged and the field is left unset on the row.
        /// </summary>
        private static readonly SortedSet<string> _IntegerFields = new SortedSet<string>()
        {
            "RowNumber",
            "time-taken",
            "sc-status", "sc-substatus", "sc-win32-status", "sc-bytes", "cs-bytes",
            "s-port",
        };
        /// <summary>
        /// Cache for value that are probably repeated
        /// </summary>
        private SortedList<string, Dictionary<string, string>> _FieldValuesCache = new SortedList<string, Dictionary<string, string>>();
        /// <summary>
        /// Running record number for events. GetRecords resets it to zero, while GetRecordsEx keeps
        /// it across calls.
        /// </summary>
        protected long _LastId;
        /// <summary>
        /// These three flags are set from the current #Fields: header or query columns. FillEvent
        /// reads those fields only when their flag is true.
        /// </summary>
        protected bool _CookieField;
        protected bool _RefererField;
        protected bool _TimeTakenField;

        public const string HostNameField = "cs-host";
        protected bool _SetHostName;

        protected ReverseDnsEngine _ReverseDnsEngine;

        public abstract void Proceed(ILogRow row, List<string> paramNames);

        public LoadIISLogsSettings Settings { get; set; }

        public IProgressNotification ProgressNotification
        {
            get
            {
                return _ProgressNotification;
            }
            set
            {
                _ProgressNotification = value;
            }
        }

        public IScanLogsProgress LoadProgress { get; set; }

        /// <summary>
        /// Fills RefererSite, RefererPath and RefererData, and pulls gclid, ad or search keywords
        /// out of known referer hosts. Any parse failure blanks the three referer fields but keeps
        /// values already set.
        /// </summary>
        protected void AnalyzeReferer(string referer, IBaseEvent winEvent)
        {
            try
            {
                // Both spellings of the unknown marker are treated as no referer.
                if (!string.IsNullOrWhiteSpace(referer) && referer != "Unkown" && referer != "Unknown")
                {
                    var u = new Uri(referer);
                    var host = u.GetComponents(UriComponents.Host, UriFormat.SafeUnescaped);
                    winEvent["RefererSite"] = host;
                    var path = u.GetComponents(UriComponents.Path, UriFormat.SafeUnescaped);
                    var data = u.GetComponents(UriComponents.Query, UriFormat.SafeUnescaped);
                    winEvent["RefererPath"] = string.IsNullOrEmpty(path) ? "" : path;
                    winEvent["RefererData"] = string.IsNullOrEmpty(data) ? "" : data;

                    var query = HttpUtility.ParseQueryString(u.Query);
                    if (query != null)
                    {
                        if (Settings.ExtractGclid)
                        {
                            foreach (string s in query.Keys)
                            {
                                // Only the first gclid key is taken; the loop stops there.
                                if (s != null && s.ToLower() == "gclid")
                                {
                                    winEvent["gclid"] = query[s];
                                    break;
                                }
                            }
                        }

                        // The ad host is matched case-sensitively, but the bing and google hosts
                        // are lower-cased before the match.
                        if (Settings.ExtractAdKeywords && host == "googleads.g.doubleclick.net")
                        {
                            foreach (string s in query.Keys)
                            {
                                // Later kw or url keys overwrite earlier ones, since this loop
                                // does not stop.
                                if (s != null && s.ToLower() == "kw")
                                {
                                    winEvent["AdKeyWords"] = query[s];
                                }
                                else if (s != null && s.ToLower() == "url")
                                {
                                    var url = HttpUtility.UrlDecode(query[s]);
                                    winEvent["AdUrl"] = url;
                                    // An AdUrl that is not an absolute URI leaves AdWebSite unset
                                    // and does not blank the referer fields.
                                    try
                                    {
                                        var u2 = new Uri(url);
                                        var host2 = u2.GetComponents(UriComponents.Host, UriFormat.SafeUnescaped);
                                        winEvent["AdWebSite"] = host2;
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        else if (host.ToLower() == "www.bing.com")
                        {
                            if (Settings.ExtractSearchKeywords)
                            {
                                foreach (string s in query.Keys)
                                {
                                    if (s != null && s.ToLower() == "q" && !string.IsNullOrWhiteSpace(query[s]))
                                    {
                                        winEvent["SearchKeyWords"] = query[s];
                                    }
                                }
                            }
                        }
                        else if (host.ToLower().StartsWith("www.google."))
                        {
                            // With UriFormat.SafeUnescaped the path carries no leading slash,
                            // which is why it is matched against "search" and not "/search".
                            var pathLower = path.ToLower();
                            if (pathLower == "search" || pathLower == "m/search" || pathLower == "m")
                            {
                                if (Settings.ExtractSearchKeywords)
                                {
                                    foreach (string s in query.Keys)
                                    {
                                        if (s != null && s.ToLower() == "q" && !string.IsNullOrWhiteSpace(query[s]))
                                        {
                                            winEvent["SearchKeyWords"] = query[s];
                                        }
                                    }
                                }
                            }
                            else if ((pathLower == "afs/ads" || pathLower == "aclk") && Settings.ExtractAdKeywords)
                            {
                                foreach (string s in query.Keys)
                                {
                                    if (s != null && s.ToLower() == "q" && !string.IsNullOrWhiteSpace(query[s]))
                                    {
                                        winEvent["AdKeyWords"] = query[s];
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    winEvent["RefererSite"] = "";
                    winEvent["RefererPath"] = "";
                    winEvent["RefererData"] = "";
                }

            }
            catch (Exception)
            {
                winEvent["RefererSite"] = "";
                winEvent["RefererPath"] = "";
                winEvent["RefererData"] = "";
            }
        }

        /// <summary>
        /// Sets cs-uri, copies the configured query values onto the event, and may strip gclid or
        /// X-ARR-LOG-ID from csUriQuery. The caller writes the stripped query back as cs-uri-query.
        /// </summary>
        private void AnalyzeQuery(IBaseEvent webEvent, string csUriStem, ref string csUriQuery)
        {
            if (!string.IsNullOrEmpty(csUriQuery))
            {
                var query = HttpUtility.ParseQueryString(csUriQuery);

                foreach (string s in query.Keys)
                {
                    if (s != null)
                    {
                        var keyLower = s.ToLower();
                        var value = query[s];

                        if (keyLower == "gclid")
                        {
                            if (Settings.ExtractGclid)
                            {
                                SetNewParam(webEvent, "gclid", value);
                                // The key is removed by its lower-case name and the value as
                                // decoded by ParseQueryString, so a key in another case or an
                                // encoded value stays in the query.
                                RemoveVariableFromQuery(ref csUriQuery, "gclid", value);
                            }
                        }
                        else if (s.ToUpper() == "X-ARR-LOG-ID")
                        {
                            if (Settings.IgnoreXArrLogIdVariable)
                            {
                                SetNewParam(webEvent, "X-ARR-LOG-ID", value);
                                RemoveVariableFromQuery(ref csUriQuery, "X-ARR-LOG-ID", value);
                            }
                        }
                        else
                        {
                            string paramName;
                            // The Count check skips the lookup when no query parameters are
                            // configured.
                            if (_VariablesToExtract.Count > 0 && _VariablesToExtract.TryGetValue(keyLower, out paramName))
                            {
                                SetNewParam(webEvent, paramName, value);
                            }
                        }
                    }
                }

                if (Settings.ExtractActiveSyncInfo && csUriStem == "/Microsoft-Server-ActiveSync/default.eas")
                {
                    foreach (string s in query.Keys)
                    {
                        if (s != null && s.ToLower() == "deviceid")
                        {
                            SetNewParam(webEvent, "ActiveSyncDeviceId", query[s]);
                        }
                        else if (s != null && s.ToLower() == "devicetype")
                        {
                            SetNewParam(webEvent, "ActiveSyncDeviceType", query[s]);
                        }
                        else if (s != null && s.ToLower() == "cmd")
                        {
                            SetNewParam(webEvent, "ActiveSyncCmd", query[s]);
                        }
                    }

                }

                // When nothing is left after stripping, the ? is dropped. For example, stem /a
                // with query gclid=x becomes /a.
                SetNewParam(webEvent, "cs-uri", $"{csUriStem ?? "/"}{(string.IsNullOrWhiteSpace(csUriQuery) ? string.Empty : "?")}{csUriQuery}");
            }
            else
            {
                SetNewParam(webEvent, "cs-uri", csUriStem);
            }

        }

        /// <summary>
        /// Removes key=value along with a neighbouring &amp; when one is present. For example,
        /// a=1&amp;gclid=x&amp;b=2 becomes a=1&amp;b=2.
        /// </summary>
        static void RemoveVariableFromQuery(ref string query, string key, string value)
        {
            var expression = $"{key}={value}";

            query = query.Replace($"&{expression}", string.Empty);
            query = query.Replace($"{expression}&", string.Empty);
            query = query.Replace(expression, string.Empty);
        }

        /// <summary>
        /// Cookies are split on ';' and then on '='. Keys and values are URL-decoded and trimmed,
        /// and a later cookie with the same key overwrites an earlier one.
        /// </summary>
        private void AnalyzeCookies(IBaseEvent webEvent, string cookies)
        {
            if (!string.IsNullOrWhiteSpace(cookies))
            {
                foreach (var s in cookies.Split(';'))
                {
                    var e = s.Split('=');
                    if (e.Length >= 2)
                    {
                        var key = HttpUtility.UrlDecode(e[0]).Trim();
                        var valueRaw = e[1];
                        // Value can contain '='
                        if (e.Length > 2)
                            valueRaw = s.Substring(e[0].Length + 1);
                        var value = HttpUtility.UrlDecode(valueRaw).Trim();

                        if (key == "ASP.NET_SessionId")
                        {
                            if (Settings.ExtractASPSessionId)
                            {
                                webEvent["ASPSessionId"] = value;
                            }
                        }
                        else if (key == "PHPSESSID")
                        {
                            if (Settings.ExtractPHPSessionId)
                            {
                                webEvent["PHPSessionId"] = value;
                            }
                        }
                        else
                        {
                            string paramName;
                            if (_CookiesToExtract.Count > 0 && _CookiesToExtract.TryGetValue(key.ToLower(), out paramName))
                            {
                                SetNewParam(webEvent, paramName, value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Values are stored through the per-field cache, so repeated strings share one instance.
        /// </summary>
        protected void SetNewParam(IBaseEvent winEvent, string paramName, string value)
        {
            winEvent[paramName] = GetValueFromCache(paramName, value);
        }

        protected static object GetValue(ILogRow row, string fieldName)
        {
            object value;
            row.TryGetParamValue(fieldName, out value);
            return value;
        }

        /// <summary>
        /// Copies one log row onto webEvent. It returns false, leaving the event partly filled,
        /// when the user agent or file extension is excluded.
        /// </summary>
        protected bool FillEvent(ILogRow row, List<string> paramNames, IBaseEvent webEvent)
        {
            object eventTime;
            if (row.TryGetParamValue("EventTime", out eventTime))
            {
                webEvent.EventTime = (DateTime)eventTime;
            }
            else
            {
                // Rows without EventTime combine the Date part with the TimeOfDay of Time and
                // convert the result to local time.
                webEvent.EventTime = (((DateTime)row["Date"]).AddTicks(((DateTime)row["Time"]).TimeOfDay.Ticks)).ToLocalTime();
            }
            webEvent["EventTime"] = webEvent.EventTime;

            var userAgent = GetValue(row, "cs(User-Agent)") as string;
            if (userAgent != null && _ExcludedUserAgents.Contains(userAgent))
            {
                return false;
            }

            var csUriStem = GetValue(row, "cs-uri-stem") as string;
            if (!string.IsNullOrWhiteSpace(csUriStem))
            {
                // The extension is taken from the last path segment after its final dot. For
                // example, /a/b.min.js gives js, and /a.b/c gives none.
                var f = csUriStem.Split('/');
                f = f[f.Length - 1].Split('.');
                if (f.Length >= 2)
                {
                    var extension = f[f.Length - 1];
                    if (_ExcludedExtensions.Contains(extension.ToLower()))
                    {
                        return false;
                    }
                    webEvent["FileExtension"] = extension;
                }
            }

            var cookies = _CookieField ? row["cs(Cookie)"] as string : null;
            AnalyzeCookies(webEvent, cookies);

            var csUriQuery = GetValue(row, "cs-uri-query") as string;
            AnalyzeQuery(webEvent, csUriStem, ref csUriQuery);

            if (Settings.ParseUserAgent && !string.IsNullOrEmpty(userAgent))
            {
                userAgent = HttpUtility.UrlDecode(userAgent);
                ClientInfo uaInfo;
                if (!_UaCache.TryGetValue(userAgent, out uaInfo))
                {
                    uaInfo = _UaParser.Parse(userAgent);
                    _UaCache[userAgent] = uaInfo;
                }

                SetNewParam(webEvent, "BrowserFamily", uaInfo.UA.Family);
                SetNewParam(webEvent, "Browser", uaInfo.UA.ToString());
                SetNewParam(webEvent, "OSFamily", uaInfo.OS.Family);
                SetNewParam(webEvent, "OS", uaInfo.OS.ToString());
                SetNewParam(webEvent, "Device", uaInfo.Device.ToString());
            }

            if (_TimeTakenField)
            {
                // time-taken must be held as a boxed uint, as the integer parsing stores it, or
                // this unbox throws. The value is in milliseconds.
                var starttime = webEvent.EventTime.AddMilliseconds(-(uint)row["time-taken"]);
                SetNewParam(webEvent, "StartTime", starttime.ToString());
            }

            if (_RefererField)
            {
                AnalyzeReferer(row["cs(Referer)"] as string, webEvent);
            }

            // When the row is itself the event, its fields are already in place and copying them
            // would be redundant.
            if (!ReferenceEquals(webEvent, row))
            {
                foreach (var fieldName in paramNames)
                {
                    webEvent[fieldName] = row[fieldName];
                }
            }

            // This runs after the raw fields are copied so that the stripped query overwrites the
            // raw cs-uri-query.
            if (csUriQuery != null)
            {
                webEvent["cs-uri-query"] = csUriQuery;
            }

            if (_SetHostName)
            {
                webEvent[HostNameField] = Settings.HostName;
            }

            return true;
        }

        /// <summary>
        /// Called on each #Fields: header with the renamed field list.
        /// </summary>
        protected virtual void InitTable(IList<string> fields)
        {
        }

        protected virtual IBaseEvent GetNewLogRow()
        {
            return new BaseEvent();
        }

        void GetRecordsFromFile(string logFileName, DateTime limitDate)
        {
            DateTime firstRecordDateTime;
            GetRecordsFromFile(logFileName, false, out firstRecordDateTime, limitDate);
        }

        DateTime GetFirstRecordTime(string logFileName)
        {
            DateTime firstRecordDateTime;
            var limitDate = DateTime.MinValue;
            GetRecordsFromFile(logFileName, true, out firstRecordDateTime, limitDate);
            return firstRecordDateTime;
        }

        /// <summary>
        /// Interns strings per field name so that equal values share one instance. Time values are
        /// not interned, since they rarely repeat, and null passes through unchanged.
        /// </summary>
        string GetValueFromCache(string fieldName, string rawValue)
        {
            string value;
            if (fieldName != "Time" && rawValue != null)
            {
                if (!_FieldValuesCache.ContainsKey(fieldName))
                {
                    _FieldValuesCache[fieldName] = new Dictionary<string, string>();
                }

                if (!_FieldValuesCache[fieldName].TryGetValue(rawValue, out value))
                {
                    _FieldValuesCache[fieldName][rawValue] = rawValue;
                    value = rawValue;
                }
            }
            else
            {
                value = rawValue;
            }

            return value;
        }

        int _RecordNumber;

        /// <summary>
        /// Parses a W3C log file directly. With onlyGetFirstDate it returns the timestamp of the
        /// first row that is not excluded; otherwise it emits rows at or after limitDate. The file
        /// is opened with ReadWrite sharing so a log still being written can be read.
        /// </summary>
        void GetRecordsFromFile(string logFileName, bool onlyGetFirstDate, out DateTime firstRecordDateTime, DateTime limitDate)
        {
            long fileLength = 0;
            var logName = Path.GetFileName(logFileName);
            firstRecordDateTime = DateTime.MinValue;

            List<string> fields = null;
            var dateFieldIndex = -1;
            var timeFieldIndex = -1;
            var csUriStem = -1;
            // Counts emitted rows in this file: RowNumber runs 0, 1, 2 and StagePosition 1, 2, 3.
            var rowsInFile = 0;

            using (var fs = new FileStream(logFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fileLength = fs.Length;
                using (var sr = new StreamReader(fs))
                {
                    while (!sr.EndOfStream)
                    {
                        var line = sr.ReadLine();
                        var row = line.Split(' ');

                        if (row.Length > 1)
                        {
                            switch (row[0])
                            {
                                case "#Version:":
                                case "#Software:":
                                case "#Start-Date:":
                                case "#End-Date:":
                                case "#Date:":
                                case "#Remark:":
                                    break;

                                // A new header can appear mid-file; the indexes and field flags
                                // are recomputed each time.
                                case "#Fields:":
                                    fields = row.Skip(1).ToList();
                                    dateFieldIndex = -1;
                                    timeFieldIndex = -1;
                                    csUriStem = -1;
                                    for (int i = 0; i < fields.Count; i++)
                                    {
                                        var field = fields[i];
                                        switch (field)
                                        {
                                            case "date":
                                                dateFieldIndex = i;
                                                // date and time are renamed to Date and Time, the
                                                // names FillEvent expects.
                                                fields[i] = "Date";
                                                break;

                                            case "time":
                                                timeFieldIndex = i;
                                                fields[i] = "Time";
                                                break;

                                            case "cs-uri-stem":
                                                csUriStem = i;
                                                break;
                                        }
                                    }
                                    _CookieField = fields.Contains("cs(Cookie)");
                                    _RefererField = fields.Contains("cs(Referer)");
                                    _TimeTakenField = fields.Contains("time-taken");
                                    InitTable(fields);

                                    break;

                                default:
                                    if (fields == null)
                                    {
                                        throw new Exception("Invalid W3C log file!");
                                    }

                                    // A value containing a space would shift the columns, so a row
                                    // whose count differs from the header aborts the whole file.
                                    if (row.Length != fields.Count)
                                        throw new Exception("Invalid number of columns");

                                    if (csUriStem >= 0)
                                    {
                                        var csUriStemValue = row[csUriStem];

                                        if (!string.IsNullOrWhiteSpace(csUriStemValue))
                                        {
                                            var f = csUriStemValue.Split('/');
                                            f = f[f.Length - 1].Split('.');
                                            if (f.Length >= 2)
                                            {
                                                var extension = f[f.Length - 1];
                                                if (_ExcludedExtensions.Contains(extension.ToLower()))
                                                {
                                                    // The extension filter runs before the date check,
                                                    // so skipped rows never need a valid date or time.
                                                    continue;
                                                }
                                            }
                                        }
                                    }

                                    if (dateFieldIndex == -1 || timeFieldIndex == -1)
                                    {
                                        throw new Exception("The required Date or Time field is missing!");
                                    }

                                    var dateValue = row[dateFieldIndex].Split('-');
                                    var timeValue = row[timeFieldIndex].Split(':');

                                    // Expects yyyy-MM-dd and HH:mm:ss. A malformed value throws
                                    // and ends the file.
                                    var recordLogTime = new DateTime(int.Parse(dateValue[0]), int.Parse(dateValue[1]), int.Parse(dateValue[2]),
                                        int.Parse(timeValue[0]), int.Parse(timeValue[1]), int.Parse(timeValue[2]));

                                    if (onlyGetFirstDate)
                                    {
                                        firstRecordDateTime = recordLogTime;
                                        return;
                                    }

                                    if (recordLogTime < limitDate)
                                    {
                                        continue;
                                    }

                                    var evtParams = GetNewLogRow();
                                    _RecordNumber++;
                                    evtParams["RowNumber"] = rowsInFile;
                                    // W3C times are UTC; the kind is Unspecified, so ToLocalTime
                                    // converts them as UTC.
                                    evtParams.EventTime = recordLogTime.ToLocalTime();

                                    for (int i = 0; i < fields.Count; i++)
                                    {
                                        var fieldName = fields[i];
                                        var fieldValue = row[i];
                                        try
                                        {
                                            if (IsFieldInteger(fieldName))
                                            {
                                                evtParams[fieldName] = uint.Parse(fieldValue);
                                            }
                                            else
                                            {
                                                var value = GetValueFromCache(fieldName, fieldValue);
                                                // W3C logs write "-" for an empty field, and it is
                                                // stored as an empty string.
                                                evtParams[fieldName] = value == "-" ? string.Empty : value;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TraceEx.WriteLine(string.Format("Invalide value {0} for field {1}: {2}", fieldValue, fieldName, ex.Message));
                                        }
                                    }
                                    Proceed(evtParams, fields);

                                    _ProgressNotification.StagePosition = ++rowsInFile;
                                    if (LoadProgress != null)
                                    {
                                        LoadProgress.OnProgress(new ScanComputerLogsState()
                                        {
                                            LogName = logName,
                                            CurrentEvent = (int)fs.Position,
                                            EventsInLog = (int)fileLength,
                                            TotalScanned = _TotalPosition + fs.Position,
                                            TotalEvents = _TotalSize,
                                        })
                                            ;
                                    }
                                    break;
                            }

                        }
                    }

                }

                // Adds the file size, not the bytes read, so overall progress stays consistent
                // when a file is skipped partway.
                _TotalPosition += fileLength;
            }
        }

        long _TotalPosition;
        long _TotalSize;

        /// <summary>
        /// Loads either the whole folder or the chosen files, newest first. Each file is scanned
        /// once for its first timestamp and then read in full.
        /// </summary>
        public void GetRecordsEx()
        {
            var iisLogs = Settings.WholeFolder ? Directory.EnumerateFiles(Settings.LogFolder, "*.log") : Settings.LogFiles;

            _SetHostName = !string.IsNullOrWhiteSpace(Settings.HostName);

            _ExcludedUserAgents.Clear();
            if (Settings.IgnoreAlwaysOnRequest)
                _ExcludedUserAgents.Add("AlwaysOn");

            _ExcludedExtensions.Clear();
            foreach (var s in Settings.ExcludedExtensions)
            {
                _ExcludedExtensions.Add(s);
            }

            _VariablesToExtract.Clear();
            foreach (var se in Settings.QueryParametersToExtract)
            {
                _VariablesToExtract.Add(se.ToLower(), se);
            }

            _CookiesToExtract.Clear();
            foreach (var se in Settings.CookiesToExtract)
            {
                _CookiesToExtract.Add(se.ToLower(), se);
            }

            var logList = new List<Tuple<DateTime, string>>();
            foreach (var f in iisLogs)
            {
                logList.Add(new Tuple<DateTime, string>(GetFirstRecordTime(f), f));
            }

            var filteredLogs = new List<string>();
            // A date limit applies only when a whole folder is loaded; chosen files are read
            // completely.
            var limitDate = Settings.IsDateLimit && Settings.WholeFolder ? DateTime.Today.AddDays(-Settings.DaysToAnalyze) : DateTime.MinValue;

            // Files are taken newest first, including the first file that starts at or before the
            // limit, because it can still hold later rows; older files are skipped.
            foreach (var t in logList.OrderByDescending(t => t.Item1))
            {
                var exitBefore = t.Item1 > limitDate;
                filteredLogs.Add(t.Item2);
                if (!exitBefore)
                    break;
            }

            _TotalSize = 0;
            MaximumLimitReached = false;

            foreach (var f in filteredLogs)
            {
                _TotalSize += new FileInfo(f).Length;
            }
            foreach (var f in filteredLogs)
            {
                _ProgressNotification.WriteStage(Path.GetFileName(f));
                GetRecordsFromFile(f, limitDate);

                // Checked only between files, so the last file is always read to its end.
                if (_RecordNumber > EffectiveMaxRecords)
                {
                    MaximumLimitReached = true;
                    break;
                }
            }

            if (Settings.ClientIpReverseDns)
            {
                _ProgressNotification.WriteStage("Waiting reverse DNS");
                _ReverseDnsEngine.WaitDone(-1);
            }

            _ProgressNotification.WriteStage(string.Empty);

        }
        public bool MaximumLimitReached { get; private set; }

        /// <summary>
        /// Loads logs through a Log Parser query. Rows are passed in query order, and a new
        /// LogFilename value starts a new stage.
        /// </summary>
        public void GetRecords(string folder, string queryTemplate = null)
        {
            var queryClass = new LogQueryClassClass();
            var inFormat = new COMW3CInputContextClassClass();
            queryTemplate = queryTemplate ?? DefaultQueryTemplate;
            var query = string.Format(queryTemplate, Path.GetDirectoryName(folder), folder);

            var recordSet = queryClass.Execute(query, inFormat);

            var columnNames = new List<string>();
            for (int i = 0; i < recordSet.getColumnCount(); i++)
            {
                columnNames.Add(recordSet.getColumnName(i));
            }
            _CookieField = columnNames.Contains("cs(Cookie)");
            _RefererField = columnNames.Contains("cs(Referer)");
            _TimeTakenField = columnNames.Contains("time-taken");

            _LastId = 0;
            long initLogId = 0;
            string currentLogFile = string.Empty;
            int rowsInFile = 0;

            while (!recordSet.atEnd())
            {
                var row = new IisRecord(recordSet.getRecord(), recordSet);

                if ((string)row["LogFilename"] != currentLogFile)
                {
                    if (currentLogFile != string.Empty)
                        Console.WriteLine("{0} done {1} records", currentLogFile, (_LastId - initLogId));
                    initLogId = _LastId;
                    currentLogFile = (string)row["LogFilename"];
                    _ProgressNotification.WriteStage(currentLogFile);
                    rowsInFile = 0;
                }

                Proceed(row, columnNames);
                _ProgressNotification.StagePosition = ++rowsInFile;
                recordSet.moveNext();
            }
            // This always waits on reverse DNS, even when ClientIpReverseDns is off, unlike
            // GetRecordsEx.
            _ReverseDnsEngine.WaitDone(-1);

            _ProgressNotification.WriteStage(string.Empty);

        }
        /// <summary>
        /// Maps Log Parser column type codes 1, 3 and 4 to .NET types; any other code becomes
        /// object.
        /// </summary>
        protected static Type GetColumnType(int iType)
        {
            switch (iType)
            {
                case 3: return typeof(string);
                case 1: return typeof(int);
                case 4: return typeof(DateTime);
            }
            return typeof(object);
        }

        protected internal static bool IsFieldInteger(string field)
        {
            return _IntegerFields.Contains(field);
        }
    }
}
