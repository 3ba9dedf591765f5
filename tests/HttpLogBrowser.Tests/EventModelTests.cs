using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvtBaseLibrary;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class EventModelTests
    {
        [Fact]
        public void EventParametersCanBeSetRenamedChangedAndAdded()
        {
            var winEvent = new WinEvent { EventId = 7, EventTime = new DateTime(2026, 1, 2), EventType = EventLevel.Warning, Source = "Src" };
            winEvent.SetParams(new List<object> { "a", "b" });
            Assert.Equal(new[] { "Param1", "Param2" }, winEvent.ParamNames);
            winEvent.SetParamNames(new List<string> { "First", "Second" });
            Assert.Equal("b", winEvent["Second"]);
            Assert.Equal(Enumerable.Range(0, winEvent.FieldCount).Select(winEvent.GetValue), Enumerable.Range(0, winEvent.FieldCount).Select(i => winEvent[i]));
            winEvent.RenameParam(0, "Level");
            winEvent.ChangeParam(1, "Message", "changed");
            winEvent.AddParam("Extra", "one");
            winEvent.AddParam("Extra", "again");

            Assert.Equal(new[] { "Level", "Message", "Extra", "_Extra" }, winEvent.ParamNames);
            Assert.Equal("a", winEvent.NamedParams["Level"]);
            Assert.Equal("changed", winEvent.NamedParams["Message"]);
            Assert.Equal("again", winEvent.NamedParams["_Extra"]);
            Assert.Throws<KeyNotFoundException>(() => winEvent.NamedParams["First"]);
            Assert.Throws<Exception>(() => winEvent.SetParams(new List<object> { "x" }));

            Assert.Equal(string.Concat(new[] { "a", "changed", "one", "again" }.Select(x => x + Environment.NewLine)), winEvent.Description);
            winEvent.Description = new string('x', 300);
            Assert.Equal(159, winEvent.ToString().Length);
        }

        [Fact]
        public void TableRowsReadAsEvents()
        {
            var table = new LogDataTable();
            table.Columns.Add("EventTime", typeof(DateTime));
            table.Columns.Add("User", typeof(string));
            var time = new DateTime(2026, 3, 4, 5, 6, 7);
            var row = (LogDataRow)table.NewRow();
            row.EventTime = time;
            table.Rows.Add(row);

            ILogRow logRow = row;
            object value;
            Assert.Equal(time, ((IBaseEvent)row).EventTime);
            Assert.True(logRow.TryGetParamValue("User", out value));
            Assert.Equal(DBNull.Value, value);
            Assert.False(logRow.TryGetParamValue("Missing", out value));
            Assert.Equal("User", logRow.GetFieldName(1));

            var wrapper = new ObjectWrapperDataRow(1, row) { Value = "bob" };
            Assert.Equal("bob", row["User"]);
            wrapper.FieldName = "Account";
            Assert.True(table.Columns.Contains("Account"));

            var dataRowEvent = new DataRowEvent(row, DataRowEvent.GetParamNames(table));
            var otherTable = new LogDataTable();
            otherTable.Columns.Add("Host", typeof(string));
            new DataRowEvent(otherTable.Rows.Add("h"), DataRowEvent.GetParamNames(otherTable));
            Assert.Equal(time, dataRowEvent.EventTime);
            Assert.Equal(new[] { "EventTime", "Account" }, dataRowEvent.ParamNames);
            Assert.Equal("bob", dataRowEvent.GetFields().Last().Value);
            Assert.True(dataRowEvent.TryGetParamValue("Account", out value));
            Assert.False(dataRowEvent.TryGetParamValue("User", out value));
            dataRowEvent.Params[1] = "copy";
            Assert.Equal("bob", row["Account"]);
        }
    }
}
