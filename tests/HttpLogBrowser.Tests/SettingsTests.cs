using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using EvtBaseLibrary;
using EvtBaseLibrary.ViewModels;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreSavedAndReadBackWithFallbacks()
        {
            var file = Path.Combine(TestFiles.NewFolder(), "settings.xml");
            var fresh = (LoadIISLogsSettings)ClassHelper.DeSerialize(file, typeof(LoadIISLogsSettings));
            Assert.True(fresh.WholeFolder);
            Assert.Equal(30, fresh.DaysToAnalyze);
            Assert.Contains("css", fresh.ExcludedExtensions);
            Assert.Empty(fresh.CookiesToExtract);

            ClassHelper.Serialize(file, new LoadIISLogsSettings { Name = "first", DaysToAnalyze = 3 });
            var read = (LoadIISLogsSettings)ClassHelper.DeSerialize(file, typeof(LoadIISLogsSettings));
            Assert.Equal("first", read.Name);
            Assert.Equal(3, read.DaysToAnalyze);
            Assert.Contains("woff2", read.ExcludedExtensions);
            Assert.NotNull(read.LogFiles);

            ClassHelper.Serialize(file, new LoadIISLogsSettings { Name = "second" });
            File.WriteAllText(file, "broken");
            Assert.Equal("first", ((LoadIISLogsSettings)ClassHelper.DeSerialize(file, typeof(LoadIISLogsSettings))).Name);

            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "settings.old.xml"), "broken");
            Assert.Equal("first", ((LoadIISLogsSettings)ClassHelper.DeSerialize(file, typeof(LoadIISLogsSettings))).Name);
        }

        class Counter
        {
            [System.ComponentModel.DefaultValue(null)]
            public string Note { get; set; }
            public int Count { get; private set; }
        }

        [Fact]
        public void ViewModelToModelCopiesListsBothWays()
        {
            var counter = new Counter { Note = "x" };
            ClassHelper.InitProperties(counter);
            Assert.Null(counter.Note);
            ClassHelper.ViewModelToModel(true, new Counter { Note = "y" }, counter);
            Assert.Equal("y", counter.Note);

            var model = new LoadIISLogsSettings { Name = "model", CookiesToExtract = new ObservableCollection<string> { "c" } };
            var copy = new LoadIISLogsSettings();
            ClassHelper.ViewModelToModel(true, model, copy);
            Assert.Equal("model", copy.Name);
            Assert.Equal(new[] { "c" }, copy.CookiesToExtract);
            Assert.NotSame(model.CookiesToExtract, copy.CookiesToExtract);

            copy.Name = "copy";
            copy.CookiesToExtract.Add("d");
            ClassHelper.ViewModelToModel(false, model, copy);
            Assert.Equal("copy", model.Name);
            Assert.Equal(new[] { "c", "d" }, model.CookiesToExtract);
            Assert.NotSame(model.CookiesToExtract, copy.CookiesToExtract);
        }

        [Fact]
        public void InitCreatesTheFoldersAndTheTraceLog()
        {
            ApplicationHelper.Init("Vendor", "HttpLogBrowserTests", true);
            TraceEx.WriteLine("trace {0}", 42);
            var log = Path.Combine(ApplicationHelper.ApplicationUserFolder, "Log.txt");
            Trace.Flush();
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("trace 42", reader.ReadToEnd());
            }
        }

        [Fact]
        public void CollapsableElementsFollowTheirSavedState()
        {
            var saved = new PersistentCollapsableElement { IsAuto = true };
            var element = new EvtBaseLibrary.ViewModels.Statistics.FieldStat(saved, new PersistentCollapsableElement(), new PersistentCollapsableElement());
            var changes = new System.Collections.Generic.List<string>();
            element.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            Assert.True(element.IsVisible);
            Assert.True(element.IsAuto);
            element.IsHidden = false;
            Assert.Empty(changes);
            Assert.True(saved.IsAuto);

            element.IsVisible = false;
            Assert.True(saved.IsCollapsed);
            Assert.False(saved.IsAuto);
            Assert.Equal("Show", element.HideShow);
            Assert.Contains("IsVisible", changes);
            Assert.Contains("HideShow", changes);

            element.DoHideShowChart();
            Assert.True(element.IsVisible);
            Assert.True(element.IsChartVisible);
            Assert.Equal("Hide chart", element.HideShowChart);
        }
    }
}
