using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using EvtBaseLibrary;
using EvtBaseLibrary.ViewModels;
using HttpLogBrowser.Models;
using HttpLogBrowser.ViewModels;
using LogUILibrary.Models;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class MainWindowViewModelTests
    {
        /// <summary>
        /// 30 rows, one a minute (the first 9 s past it, off the time chart's 10 s unit): ann on
        /// even minutes, bob on odd ones; time-taken runs 0 to 29; the first ten are /a with a
        /// gclid, the others /b.
        /// </summary>
        static string WriteLogs()
        {
            var folder = TestFiles.NewFolder();
            TestFiles.WriteLog(folder, "u_ex1.log", Enumerable.Range(0, 30).Select(i =>
                TestFiles.Row("2026-01-01 10:" + i.ToString("00") + (i == 0 ? ":09" : ":00"), i < 10 ? "/a" : "/b", i < 10 ? "gclid=g" : "-", i % 3 == 0 ? 404 : 200,
                    cookie: "user=" + (i % 2 == 0 ? "ann" : "bob"), timeTaken: i)).ToArray());
            return folder;
        }

        static async Task<MainWindowViewModel> Loaded(AppSettings settings = null)
        {
            settings = settings ?? new AppSettings();
            settings.DefaultTimeSelection.TimeSelectionMode = TimeSelectionModes.NoFilter;
            var viewModel = MainWindowViewModel.Create(settings);
            var logSettings = new LoadIISLogsSettings { LogFolder = WriteLogs() };
            logSettings.CookiesToExtract.Add("user");
            var messages = new MessageBoxDouble();
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(null, messages);
            await viewModel.LoadLogs(logSettings);
            Assert.Empty(messages.Messages);
            return viewModel;
        }

        static DataView View(MainWindowViewModel viewModel)
        {
            return (DataView)viewModel.LogDataSource;
        }

        static FieldCondition Condition(string field, object value, ComparisonOperator op = ComparisonOperator.Equal)
        {
            return new FieldCondition { FieldName = field, Value = value, Operator = op };
        }

        [Fact]
        public async Task LoadLogsShowsEventsColumnsAndStatistics()
        {
            var viewModel = await Loaded();

            var view = View(viewModel);
            Assert.Equal(30, view.Count);
            Assert.Equal(new DateTime(2026, 1, 1, 10, 29, 0).ToLocalTime(), ((LogDataRow)view[0].Row).EventTime);
            Assert.Equal(view.Table.Columns.Count, viewModel.Columns.Count);
            Assert.Equal("EventTime", viewModel.Columns[0].FieldName);
            Assert.Equal(viewModel.Columns.Single(c => c.FieldName == "user").VisibleIndex, viewModel.FieldOrder["user"]);

            var statistics = viewModel.FieldStatisticsViewModel;
            var stem = statistics.FullFieldStatistics.Single(f => f.Field == "cs-uri-stem");
            var get = stem.ValueStats.Single(v => (string)v.Value == "/a");
            Assert.Equal(10, get.Stat);
            Assert.Equal(100.0 / 3, get.Percent, 6);
            Assert.Contains("cs-method", statistics.SingleValueFieldNames);
            Assert.Equal(30, statistics.TimeStatistics.Take(statistics.TimeStatistics.Length - 1).Sum(t => t.Stat));

            var timeTaken = statistics.FullFieldStatistics.Single(f => f.Field == "time-taken");
            Assert.True(timeTaken.IsHistogramVisible);
            Assert.Equal(0, timeTaken.NumericValueStats[0].NumericValue);
            Assert.Equal(1, timeTaken.NumericValueStats[0].Stat);
            Assert.Equal(30, timeTaken.NumericValueStats.Sum(v => v.Stat));
            Assert.Equal(5, new EvtBaseLibrary.ViewModels.Statistics.ValueStat { Value = 5 }.NumericValue);

            viewModel.Search(Condition("cs-uri-stem", "/b"));
            Assert.Contains("gclid", viewModel.FieldStatisticsViewModel.NullValueFieldNames);
        }

        static DateTime Minute(int minute)
        {
            return new DateTime(2026, 1, 1, 10, minute, 0).ToLocalTime();
        }

        static IEnumerable<int> Minutes(MainWindowViewModel viewModel)
        {
            return View(viewModel).Cast<DataRowView>().Select(r => ((LogDataRow)r.Row).EventTime.ToUniversalTime().Minute).OrderBy(m => m);
        }

        [Fact]
        public async Task SearchesNarrowAddRemoveMoveThroughHistoryAndZoom()
        {
            var viewModel = await Loaded();
            var ann = new FieldValue { FieldName = "user", Value = "ann" };
            var bob = new FieldValue { FieldName = "user", Value = "bob" };

            viewModel.SearchCommand.Execute(ann.EqualCondition);
            Assert.Equal(Enumerable.Range(0, 15).Select(i => i * 2), Minutes(viewModel));
            viewModel.NarrowSearchCommand.Execute(Condition("sc-status", "404"));
            Assert.Equal(new[] { 0, 6, 12, 18, 24 }, Minutes(viewModel));
            viewModel.AddSearchCommand.Execute(Condition("cs-uri-stem", "/a"));
            var added = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 12, 18, 24 };
            Assert.Equal(added, Minutes(viewModel));
            viewModel.NarrowSearchCommand.Execute(bob.EqualCondition);
            Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Minutes(viewModel));
            viewModel.NarrowSearchCommand.Execute(bob.RemoveEqualCondition);
            Assert.Equal(added, Minutes(viewModel));
            viewModel.NarrowSearchCommand.Execute(ann.RemoveEqualCondition);
            var withoutAnn = new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 12, 15, 18, 21, 24, 27 };
            Assert.Equal(withoutAnn, Minutes(viewModel));
            viewModel.NarrowSearchCommand.Execute(Condition("cs-uri-stem", "/a", ComparisonOperator.Different));
            Assert.Equal(new[] { 12, 15, 18, 21, 24, 27 }, Minutes(viewModel));

            viewModel.PreviousSearch();
            Assert.Equal(withoutAnn, Minutes(viewModel));
            viewModel.PreviousSearch();
            Assert.Equal(added, Minutes(viewModel));
            viewModel.NextSearch();
            Assert.Equal(withoutAnn, Minutes(viewModel));
            Assert.True(viewModel.SearchHistoryItems[viewModel.iSearch].IsCurrent);
            Assert.False(viewModel.SearchHistoryItems.Last().IsCurrent);

            viewModel.GoToNextCommand.Execute(bob.EqualCondition);
            Assert.Equal(Minute(27), viewModel.CurrentItemTime);
            viewModel.GoToNextCommand.Execute(bob.EqualCondition);
            Assert.Equal(Minute(21), viewModel.CurrentItemTime);
            viewModel.GoToPreviousCommand.Execute(bob.EqualCondition);
            Assert.Equal(Minute(27), viewModel.CurrentItemTime);
            viewModel.CurrentTime = Minute(13);
            Assert.Equal(Minute(12), viewModel.CurrentItemTime);

            var query = viewModel.Query;
            var remaining = new FieldValue { FieldName = "user", Value = "Remaining values", IsVirtual = true };
            foreach (var command in new[] { viewModel.SearchCommand, viewModel.NarrowSearchCommand, viewModel.AddSearchCommand, viewModel.GoToNextCommand, viewModel.GoToPreviousCommand })
                command.Execute(remaining.EqualCondition);
            Assert.Equal(query, viewModel.Query);
            Assert.Equal(withoutAnn, Minutes(viewModel));
            Assert.Equal(Minute(12), viewModel.CurrentItemTime);

            viewModel.ZoomIn(Minute(5), Minute(10));
            Assert.Equal(new[] { 5, 6, 7, 8, 9 }, Minutes(viewModel));
            viewModel.ZoomOut();
            Assert.Equal(withoutAnn, Minutes(viewModel));
            Assert.Equal(TimeSelectionModes.NoFilter, viewModel.TimeSelectionViewModel.TimeSelectionMode);

            viewModel.SearchCommand.Execute(ann.EqualCondition);
            viewModel.SearchCommand.Execute(ann.EqualCondition);
            Assert.Equal(viewModel.SearchHistoryItems.Count - 1, viewModel.iSearch);
        }

        [Fact]
        public async Task OpenLogsLoadsTheWizardsLogsAndSavesItsProfile()
        {
            var settings = new AppSettings { LogFolder = WriteLogs() };
            settings.DefaultTimeSelection.TimeSelectionMode = TimeSelectionModes.NoFilter;
            var viewModel = MainWindowViewModel.Create(settings);
            var wizard = new DialogDouble();
            ((ISupportServices)viewModel).ServiceContainer.RegisterService("HttpLogWizardView", wizard);
            var stages = new List<string>();
            viewModel.PropertyChanged += (s, e) => { if (e.PropertyName == "Stage") stages.Add(viewModel.Stage); };

            wizard.Answer = vm => false;
            await viewModel.OpenLogs();
            Assert.Null(viewModel.LogDataSource);

            wizard.Answer = vm =>
            {
                var wizardViewModel = (HttpLogWizardViewModel)vm;
                Assert.Equal(settings.LogFolder, wizardViewModel.LogFolder);
                wizardViewModel.SaveInProfile = true;
                wizardViewModel.Name = "site";
                return true;
            };
            await viewModel.OpenLogs();

            Assert.Equal(30, View(viewModel).Count);
            Assert.Equal("site", viewModel.Profiles.Single().Name);
            Assert.Equal(30, viewModel.StagePosition);
            Assert.Equal(100, viewModel.CurrentTotalPercent);
            Assert.Equal(new[] { "u_ex1.log", "", "Displaying statistics", "" }, stages);

            viewModel.Search(Condition("cs-uri-stem", "/a"));
            Assert.Equal(10, View(viewModel).Count);
            await viewModel.LoadProfile(viewModel.Profiles.Single());
            Assert.Equal(30, View(viewModel).Count);
            Assert.Equal(string.Empty, viewModel.Query);
        }

        [Fact]
        public async Task LoadFailureIsShown()
        {
            var viewModel = MainWindowViewModel.Create(new AppSettings());
            var messages = new MessageBoxDouble();
            ((ISupportServices)viewModel).ServiceContainer.RegisterService(null, messages);

            await viewModel.LoadLogs(new LoadIISLogsSettings { LogFolder = Path.Combine(TestFiles.NewFolder(), "missing") });

            Assert.Single(messages.Messages);
            Assert.Null(viewModel.LogDataSource);
        }
    }
}
