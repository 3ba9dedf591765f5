// Stand-in for Log Parser 2.2's COM interop (MSUtil), a Windows COM program that no registry
// serves: only what the program calls. It runs "SELECT * FROM '<folder>\<pattern>' [WHERE ...]"
// over W3C log files, with the WHERE forms field [NOT] LIKE '...', field <> '...' and
// [field] <> '...' joined by AND; anything else throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MSUtil
{
    public interface ILogRecord
    {
        object getValue(int index);
    }

    public interface ILogRecordset
    {
        int getColumnCount();
        string getColumnName(int index);
        bool atEnd();
        ILogRecord getRecord();
        void moveNext();
    }

    /// <summary>
    /// The W3C input format; its defaults are the only ones used.
    /// </summary>
    public class COMW3CInputContextClassClass
    {
    }

    public class LogQueryClassClass
    {
        static readonly Regex _Query = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+'([^']+)'\s*(?:WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex _Condition = new Regex(@"^\s*(\[[^\]]+\]|[^\s<>=]+)\s*(NOT\s+LIKE|LIKE|<>)\s*'([^']*)'\s*$", RegexOptions.IgnoreCase);
        static readonly string[] _IntegerFields = { "time-taken", "sc-status", "sc-substatus", "sc-win32-status", "sc-bytes", "cs-bytes", "s-port" };

        public ILogRecordset Execute(string query, COMW3CInputContextClassClass inputFormat)
        {
            var match = _Query.Match(query);
            if (!match.Success)
                throw new ArgumentException("Unsupported query: " + query);
            var conditions = new List<Func<Dictionary<string, object>, bool>>();
            if (match.Groups[2].Success)
            {
                foreach (var text in Regex.Split(match.Groups[2].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                    conditions.Add(ParseCondition(text));
            }

            var from = match.Groups[1].Value;
            var separator = Math.Max(from.LastIndexOf('\\'), from.LastIndexOf('/'));
            var files = Directory.GetFiles(from.Substring(0, separator), from.Substring(separator + 1)).OrderBy(f => f, StringComparer.Ordinal);
            var recordSet = new LogRecordset();
            foreach (var file in files)
                ReadFile(file, recordSet, conditions);
            return recordSet;
        }

        static Func<Dictionary<string, object>, bool> ParseCondition(string text)
        {
            var match = _Condition.Match(text);
            if (!match.Success)
                throw new ArgumentException("Unsupported condition: " + text);
            var field = match.Groups[1].Value.Trim('[', ']');
            var op = Regex.Replace(match.Groups[2].Value.ToUpperInvariant(), @"\s+", " ");
            var literal = match.Groups[3].Value;
            if (op == "<>")
                return row => !string.Equals(GetText(row, field), literal, StringComparison.OrdinalIgnoreCase);
            var like = new Regex("^" + Regex.Escape(literal).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (op == "LIKE")
                return row => like.IsMatch(GetText(row, field));
            return row => !like.IsMatch(GetText(row, field));
        }

        static string GetText(Dictionary<string, object> row, string field)
        {
            object value;
            return row.TryGetValue(field, out value) && value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        }

        static void ReadFile(string file, LogRecordset recordSet, List<Func<Dictionary<string, object>, bool>> conditions)
        {
            string[] fields = null;
            int lineNumber = 0;
            foreach (var line in File.ReadLines(file))
            {
                lineNumber++;
                if (line.StartsWith("#Fields:"))
                {
                    fields = line.Substring("#Fields:".Length).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (recordSet.Columns.Count == 0)
                        recordSet.Columns.AddRange(new[] { "LogFilename", "RowNumber" }.Concat(fields));
                    continue;
                }
                if (line.StartsWith("#") || line.Trim().Length == 0)
                    continue;
                if (fields == null)
                    throw new InvalidDataException(string.Format("{0}: a row before #Fields:", file));
                var values = line.Split(' ');
                if (values.Length != fields.Length)
                    throw new InvalidDataException(string.Format("{0}({1}): wrong number of fields", file, lineNumber));

                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "LogFilename", file }, { "RowNumber", lineNumber } };
                for (int i = 0; i < fields.Length; i++)
                    row[fields[i]] = ParseValue(fields[i], values[i]);
                if (conditions.All(c => c(row)))
                    recordSet.Records.Add(recordSet.Columns.Select(c => { object v; row.TryGetValue(c, out v); return v; }).ToArray());
            }
        }

        static object ParseValue(string field, string value)
        {
            if (value == "-")
                return null;
            if (field == "date")
                return DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (field == "time")
                return DateTime.ParseExact(value, "HH:mm:ss", CultureInfo.InvariantCulture);
            if (_IntegerFields.Contains(field))
                return int.Parse(value, CultureInfo.InvariantCulture);
            return value;
        }

        class LogRecordset : ILogRecordset
        {
            public readonly List<string> Columns = new List<string>();
            public readonly List<object[]> Records = new List<object[]>();
            int _Position;

            public int getColumnCount() { return Columns.Count; }
            public string getColumnName(int index) { return Columns[index]; }
            public bool atEnd() { return _Position >= Records.Count; }
            public ILogRecord getRecord() { return new LogRecord(Records[_Position]); }
            public void moveNext() { _Position++; }
        }

        class LogRecord : ILogRecord
        {
            readonly object[] _Values;

            public LogRecord(object[] values) { _Values = values; }

            public object getValue(int index) { return _Values[index]; }
        }
    }
}
