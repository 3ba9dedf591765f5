using System;
using LogUILibrary.Models;
using LogUILibrary.ViewModels;
using Xunit;

namespace HttpLogBrowser.Tests
{
    public class TimeSelectionTests
    {
        [Fact]
        public void EachModeGivesItsRangeAndIsKept()
        {
            var saved = new DefaultTimeSelection { TimeSelectionMode = TimeSelectionModes.NoFilter, TimeLength = TimeSpan.FromHours(1) };
            var selection = new TimeSelectionViewModel(saved);
            var from = DateTime.Today.AddDays(-2).AddHours(9);
            var to = DateTime.Today.AddHours(18);
            selection.From = from;
            selection.To = to;
            DateTime actualFrom, actualTo;

            selection.GetTimeRange(out actualFrom, out actualTo);
            Assert.Equal(DateTime.MinValue, actualFrom);
            Assert.Equal(DateTime.MaxValue, actualTo);

            selection.FromTimeMode = true;
            Assert.Equal("From " + from, selection.TimeFrameDescription);
            Assert.True(selection.IsFromVisible);
            Assert.False(selection.IsTimeLengthVisible);

            selection.FromToTimeMode = true;
            Assert.Equal(string.Format("From {0} to {1}", from, to), selection.TimeFrameDescription);
            Assert.Equal(TimeSelectionModes.FromTo, saved.TimeSelectionMode);

            selection.FromTimePeriodTimeMode = true;
            Assert.Equal(string.Format("From {0} to {1}", from, from.AddHours(1)), selection.TimeFrameDescription);
            Assert.True(selection.IsTimeLengthVisible);

            selection.SinceTimePeriodTimeMode = true;
            selection.GetTimeRange(out actualFrom, out actualTo);
            Assert.InRange(actualFrom, DateTime.Now.AddHours(-1).AddMinutes(-1), DateTime.Now.AddHours(-1));
            Assert.Equal(DateTime.MaxValue, actualTo);
            Assert.False(selection.IsFromVisible);

            selection.NoFilterTimeMode = true;
            Assert.Equal("No time filter", selection.TimeFrameDescription);
            Assert.Equal("No time filter", selection.TimeSelectionCaption);

            Assert.Equal(from, saved.From);
            Assert.Equal(to, saved.To);
            Assert.Equal(TimeSpan.FromHours(1), saved.TimeLength);
            Assert.Equal(TimeSelectionModes.NoFilter, saved.TimeSelectionMode);
        }

        [Fact]
        public void WindowStateKeepsTheRestoredSize()
        {
            var state = new DefaultWindowState { Width = 800, IsMaximized = true };
            Assert.Equal(WindowStateEx.Maximized, state.WindowState);
            state.Width = 1920;
            Assert.Equal(800, state.Width);

            state.WindowState = WindowStateEx.Minimized;
            Assert.True(state.IsMaximized);
            state.WindowState = WindowStateEx.Normal;
            Assert.False(state.IsMaximized);
            state.Width = 1024;
            Assert.Equal(1024, state.Width);
        }
    }
}
