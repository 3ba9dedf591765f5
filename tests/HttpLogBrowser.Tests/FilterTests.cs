using System;
using System.Data;
using System.Linq;
using EvtBaseLibrary;
using EvtBaseLibrary.ViewModels;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class FilterTests
    {
        static FieldCondition Condition(string field, object value, ComparisonOperator op = ComparisonOperator.Equal)
        {
            return new FieldCondition { FieldName = field, Value = value, Operator = op };
        }

        static LogDataTable Table()
        {
            var table = new LogDataTable();
            table.Columns.Add("EventTime", typeof(DateTime));
            table.Columns.Add("User", typeof(string));
            table.Columns.Add("Status", typeof(string));
            foreach (var values in new[] { new object[] { "ann", "200" }, new object[] { "bob", "404" }, new object[] { "O'Brien", "404" }, new object[] { DBNull.Value, "500" } })
            {
                table.Rows.Add(DateTime.Now, values[0], values[1]);
            }
            return table;
        }

        [Fact]
        public void ConditionsFilterRows()
        {
            var rows = Table().Rows.Cast<LogDataRow>().ToArray();
            Assert.True(Condition("User", "ANN").FilterRow(rows[0]));
            Assert.False(Condition("User", "ann").FilterRow(rows[1]));
            Assert.True(Condition("User", "Null").FilterRow(rows[3]));
            Assert.True(Condition("User", null).FilterRow(rows[3]));
            Assert.False(Condition("Missing", "ann").FilterRow(rows[0]));

            var and = new BooleanRowFilter(Condition("User", "bob"), Condition("Status", "404"), BooleanOperator.And);
            var or = new BooleanRowFilter(Condition("User", "ann"), Condition("Status", "404"), BooleanOperator.Or);
            Assert.Equal(new[] { false, true, false, false }, rows.Select(and.FilterRow));
            Assert.Equal(new[] { true, true, true, false }, rows.Select(or.FilterRow));
        }

        [Fact]
        public void QueriesOfBothBuilders()
        {
            var filter = new BooleanRowFilter(Condition("User", "O'Brien"), Condition("Path", "a b\\c", ComparisonOperator.Different), BooleanOperator.Or);
            Assert.Equal("([User]='O''Brien') OR (NOT [Path]='a b\\c')", filter.GetQuery(new DataTableQueryBuilder()));
            Assert.Equal("User=O'Brien OR -Path=\"a b\\\\c\"", filter.GetQuery(new LuceneQueryBuilder()));
            Assert.Equal("[User] IS NULL", Condition("User", "Null").GetQuery(new DataTableQueryBuilder()));
            Assert.Equal("Agent=\"say \\\"hi\\\"\"", new LuceneQueryBuilder().GetExactMatchQuery("Agent", "say \"hi\""));
        }

        [Fact]
        public void DataTableQueriesSelectRows()
        {
            var builder = new DataTableQueryBuilder();
            var view = Table().DefaultView;
            var anyOf = new BooleanRowFilter(Condition("User", "ann"), Condition("User", "O'Brien"), BooleanOperator.Or);
            var narrowed = new BooleanRowFilter(anyOf, Condition("Status", "404"), BooleanOperator.And);

            view.RowFilter = narrowed.GetQuery(builder);
            Assert.Equal(new[] { "O'Brien" }, view.Cast<DataRowView>().Select(r => r["User"]));
            view.RowFilter = Condition("User", "Null").GetQuery(builder);
            Assert.Equal(new object[] { "500" }, view.Cast<DataRowView>().Select(r => r["Status"]));
        }

        [Fact]
        public void FilterElementsParseTheirForms()
        {
            var list = new FilterElement("user=(ann,\"b,c\")");
            Assert.True(list.Exact);
            Assert.Equal(new[] { "ann", "b,c" }, list.Values);
            Assert.True(list.Test("USER", "B,C"));
            Assert.False(list.Test("user", "bob"));

            var partial = new FilterElement("user:(ann)");
            Assert.False(partial.Exact);
            Assert.True(partial.Test("user", "Ann"));
            Assert.True(new FilterElement("user=ann").Test("User", "ANN"));

            var anyField = new FilterElement("(ann)");
            Assert.Equal("*", anyField.Field);
            Assert.True(anyField.Test("*", "ann"));

            Assert.Equal("Invalid search expression", Assert.Throws<Exception>(() => new FilterElement("a=b=c")).Message);
        }

        [Fact]
        public void TextHelpers()
        {
            Assert.Equal(new[] { "a=b", "\"c,d\"" }, "a=b, \"c,d\",,".SplitWhilePreservingQuotedValues(','));
            Assert.Equal("level=\"a b\"", Ext.GetExactMatchQuery("level", "a b"));
            Assert.Equal("level=a\\\\b", Ext.GetExactMatchQuery("level", "a\\b"));
            Assert.Equal("level=\"\"", Ext.GetExactMatchQuery("level", null));
            Assert.Equal("Null", Ext.GetDisplayValue((string)null));
            Assert.Equal("Empty", Ext.GetDisplayValue(""));
            Assert.Equal("a b\nc", Ext.GetDisplayValue("a \t b  \n  c"));
        }
    }
}
