using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvtBaseLibrary.ViewModels.Statistics;
using HttpLogBrowser.ViewModels;
using LogUILibrary.Models;

namespace HttpLogBrowser
{
    /// <summary>
    /// The main window: its place comes from and goes back to the settings' DefaultWindowState,
    /// and the grid gets one column per ColumnInfo of the view model.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                ViewModel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Columns")
                        Dispatcher.Invoke(UpdateColumns);
                    else if (args.PropertyName == "Profiles")
                        Dispatcher.Invoke(ProfileList.Items.Refresh);
                };
            };
        }

        MainWindowViewModel ViewModel
        {
            get { return (MainWindowViewModel)DataContext; }
        }

        void UpdateColumns()
        {
            EventGrid.Columns.Clear();
            foreach (var column in ViewModel.Columns.OrderBy(c => c.VisibleIndex))
            {
                var gridColumn = new DataGridTextColumn { Header = column.FieldName, Binding = new Binding("[" + column.FieldName + "]") };
                BindingOperations.SetBinding(gridColumn, DataGridColumn.VisibilityProperty, new Binding("IsVisible") { Source = column, Converter = new BooleanToVisibilityConverter() });
                EventGrid.Columns.Add(gridColumn);
            }
        }

        void OnEventGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (EventGrid.SelectedItem != null)
                EventGrid.ScrollIntoView(EventGrid.SelectedItem);
        }

        void OnTimeChartSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = TimeChart.SelectedItems.Cast<TimeStat>().ToList();
            if (selected.Count == 0)
                return;
            ViewModel.FieldStatisticsViewModel.MinVisibleTime = selected.Min(t => t.Time);
            ViewModel.FieldStatisticsViewModel.MaxVisibleTime = selected.Max(t => t.Time);
        }

        void OnSourceInitialized(object sender, System.EventArgs e)
        {
            var state = ViewModel.Settings.DefaultWindowState;
            Width = state.Width;
            Height = state.Height;
            Top = state.Top;
            Left = state.Left;
            WindowState = state.WindowState == WindowStateEx.Maximized ? WindowState.Maximized : WindowState.Normal;
        }

        void OnClosing(object sender, CancelEventArgs e)
        {
            var state = ViewModel.Settings.DefaultWindowState;
            state.WindowState = WindowStateEx.Normal;
            state.Width = (int)RestoreBounds.Width;
            state.Height = (int)RestoreBounds.Height;
            state.Top = (int)RestoreBounds.Top;
            state.Left = (int)RestoreBounds.Left;
            state.WindowState = WindowState == WindowState.Maximized ? WindowStateEx.Maximized : WindowStateEx.Normal;
        }
    }
}
