using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using EventEngines;
using EvtBaseLibrary;
using EvtBaseLibrary.ViewModels;
using HttpLogBrowser.Models;
using LogUILibrary.Models;
using LogUILibrary.ViewModels;

namespace HttpLogBrowser.ViewModels
{
    /// <summary>
    /// The main window: loads web server logs into a table, searches and filters its rows with a
    /// history of queries and a time selection, and keeps the profiles in the program's settings.
    /// Created only through Create(), so that the generated POCO type notifies changes.
    /// </summary>
    [POCOViewModel]
    public class MainWindowViewModel : HistoryViewModel, ILogViewerViewModel
    {
        #region Fields
        /// <summary>
        /// One condition of a query as DataTableQueryBuilder writes it, in the groups that
        /// ConditionExpression reads: front parenthesis, NOT, field, operator, value, rear
        /// parenthesis and the AND or OR that follows.
        /// </summary>
        static readonly Regex _ConditionRegex = new Regex(@"((?:NOT\s*)?\(*)\s*(NOT\s+)?(\[[^\]]+\])\s*(=|<>|IS)\s*('(?:[^']|'')*'|NULL)(\)*)\s*(AND|OR)?\s*");

        readonly AppSettings _Settings;
        readonly Stack<Tuple<TimeSelectionModes, DateTime, DateTime>> _ZoomHistory = new Stack<Tuple<TimeSelectionModes, DateTime, DateTime>>();
        #endregion

        #region Constructors
        protected MainWindowViewModel(AppSettings settings)
        {
            _Settings = settings;
            QueryBuilder = new DataTableQueryBuilder();
            Query = string.Empty;
            SearchCommand = new RelayCommand<IRowFilter>(Search);
            NarrowSearchCommand = new RelayCommand<IRowFilter>(NarrowSearch);
            AddSearchCommand = new RelayCommand<IRowFilter>(AddSearch);
            GoToNextCommand = new RelayCommand<IRowFilter>(GoToNext);
            GoToPreviousCommand = new RelayCommand<IRowFilter>(GoToPrevious);

            FieldStatisticsViewModel = new FieldStatisticsViewModel(this);
            TimeSelectionViewModel = new TimeSelectionViewModel(settings.DefaultTimeSelection);
            TimeSelectionViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "ActualFrom" || e.PropertyName == "ActualTo")
                    ApplyQuery();
            };
            ProfilesViewModel = ProfilesViewModel.Create();
            ProfilesViewModel.MainWindowViewModel = this;
            ProfilesViewModel.ParentViewModel = this;
        }

        public static MainWindowViewModel Create(AppSettings settings)
        {
            return ViewModelSource.Create(() => new MainWindowViewModel(settings));
        }
        #endregion

        #region Properties
        public AppSettings Settings
        {
            get { return _Settings; }
        }

        public FieldStatisticsViewModel FieldStatisticsViewModel { get; private set; }

        public TimeSelectionViewModel TimeSelectionViewModel { get; private set; }

        public ProfilesViewModel ProfilesViewModel { get; private set; }

        public virtual object LogDataSource { get; protected set; }

        public virtual ObservableCollection<ColumnInfo> Columns { get; protected set; }

        public virtual SortedList<string, int> FieldOrder { get; protected set; }

        /// <summary>
        /// The query applied to the rows, besides the time selection; empty for all rows.
        /// </summary>
        public virtual string Query { get; protected set; }

        public IRowFilter Filter { get; set; }

        public QueryBuilder QueryBuilder { get; private set; }

        public virtual DataRowView CurrentItem { get; set; }

        protected void OnCurrentItemChanged()
        {
            RaisePropertyChanged(() => CurrentItemTime);
        }

        public DateTime CurrentItemTime
        {
            get { return CurrentItem == null ? DateTime.MinValue : ((LogDataRow)CurrentItem.Row).EventTime; }
        }

        /// <summary>
        /// Setting it moves to the row nearest that time.
        /// </summary>
        public DateTime CurrentTime
        {
            get { return CurrentItemTime; }
            set
            {
                var view = LogDataSource as DataView;
                if (view == null)
                    return;
                CurrentItem = view.Cast<DataRowView>()
                    .OrderBy(r => Math.Abs((((LogDataRow)r.Row).EventTime - value).Ticks))
                    .FirstOrDefault();
            }
        }
        #endregion

        #region Profiles
        public ObservableCollection<LoadIISLogsSettings> Profiles
        {
            get { return _Settings.Profiles; }
        }

        public LoadIISLogsSettings DefaultHttpLogSettings
        {
            get { return _Settings.DefaultHttpLogSettings; }
        }

        public string LogFolder
        {
            get { return _Settings.LogFolder; }
            set { _Settings.LogFolder = value; }
        }

        /// <summary>
        /// Replaces the profile of the same name, or adds it.
        /// </summary>
        public void UpdateProfileInList(LoadIISLogsSettings profile)
        {
            var existing = Profiles.FirstOrDefault(p => p.Name == profile.Name);
            if (existing != null)
                Profiles[Profiles.IndexOf(existing)] = profile;
            else
                Profiles.Add(profile);
            RaiseProfilesChanged();
        }

        public void RemoveProfileFromList(LoadIISLogsSettings profile)
        {
            Profiles.Remove(profile);
            RaiseProfilesChanged();
        }

        public void RaiseProfilesChanged()
        {
            RaisePropertyChanged(() => Profiles);
            _Settings.Save();
        }
        #endregion

        #region Loading
        /// <summary>
        /// Asks for the logs and their settings in the wizard, then loads them; they are saved as
        /// a profile when the wizard says so.
        /// </summary>
        public async Task OpenLogs()
        {
            var wizardViewModel = HttpLogWizardViewModel.Create();
            ((ISupportParentViewModel)wizardViewModel).ParentViewModel = this;
            wizardViewModel.Load(DefaultHttpLogSettings);
            wizardViewModel.LogFolder = LogFolder;
            if (this.GetService<IDialogService>("HttpLogWizardView").ShowDialog(MessageButton.OKCancel, "Open logs", wizardViewModel) != MessageResult.OK)
                return;
            LogFolder = wizardViewModel.LogFolder;
            var settings = wizardViewModel.GetSettings();
            if (wizardViewModel.ActualSaveInProfile)
                UpdateProfileInList(settings);
            await LoadLogs(settings);
        }

        public Task LoadProfile(LoadIISLogsSettings profile)
        {
            return LoadLogs(profile);
        }

        public bool CanLoadProfile(LoadIISLogsSettings profile)
        {
            return profile != null;
        }

        /// <summary>
        /// Reads the logs off the UI thread, then shows their rows newest first with all rows
        /// selected, and builds the statistics. A failure is shown in a message box.
        /// </summary>
        public async Task LoadLogs(LoadIISLogsSettings settings)
        {
            try
            {
                var engine = new EventEngine();
                var loader = new LoadIISLogs(engine, null) { Settings = settings, ProgressNotification = this };
                await Task.Run(() => loader.GetRecordsEx());

                var view = engine.Table.DefaultView;
                view.Sort = "EventTime DESC";
                Columns = new ObservableCollection<ColumnInfo>(engine.Table.Columns.Cast<DataColumn>()
                    .Select(c => new ColumnInfo { FieldName = c.ColumnName, VisibleIndex = c.Ordinal }));
                FieldOrder = new SortedList<string, int>(Columns.ToDictionary(c => c.FieldName, c => c.VisibleIndex));
                LogDataSource = view;
                SetQuery(string.Empty);
            }
            catch (Exception ex)
            {
                TraceEx.WriteLine(ex);
                this.GetService<IMessageBoxService>().ShowMessage(ex.Message, "Error", MessageButton.OK, MessageIcon.Error);
            }
        }
        #endregion

        #region IProgressNotification Members
        public virtual string Stage { get; protected set; }

        public void WriteStage(string stage)
        {
            Stage = stage;
        }

        public virtual int StagePosition { get; set; }

        public virtual int CurrentTotalPercent { get; set; }
        #endregion

        #region Search
        public RelayCommand<IRowFilter> SearchCommand { get; private set; }

        public RelayCommand<IRowFilter> NarrowSearchCommand { get; private set; }

        public RelayCommand<IRowFilter> AddSearchCommand { get; private set; }

        public RelayCommand<IRowFilter> GoToNextCommand { get; private set; }

        public RelayCommand<IRowFilter> GoToPreviousCommand { get; private set; }

        /// <summary>
        /// Search, NarrowSearch, AddSearch and the go-to commands do nothing for a null filter,
        /// which a virtual value such as "Remaining values" sends.
        /// </summary>
        public void Search(IRowFilter filter)
        {
            if (filter == null)
                return;
            Filter = filter;
            SetQuery(filter.GetQuery(QueryBuilder));
        }

        /// <summary>
        /// A condition that asks for it removes its equal condition from the query instead.
        /// </summary>
        public void NarrowSearch(IRowFilter filter)
        {
            if (filter == null)
                return;
            var condition = filter as FieldCondition;
            if (condition != null && condition.RemoveCondition)
                SetQuery(RemoveEqualCondition(Query, condition));
            else
                SetQuery(CombineQuery(filter, BooleanOperator.And));
        }

        public void AddSearch(IRowFilter filter)
        {
            if (filter == null)
                return;
            SetQuery(CombineQuery(filter, BooleanOperator.Or));
        }

        string CombineQuery(IRowFilter filter, BooleanOperator booleanOperator)
        {
            var query = filter.GetQuery(QueryBuilder);
            return string.IsNullOrWhiteSpace(Query) ? query : QueryBuilder.CombineQueries(Query, query, booleanOperator);
        }

        /// <summary>
        /// Takes the condition out with the AND or OR that joins it to its neighbour; parentheses
        /// it opens or closes without the other pass to that neighbour.
        /// </summary>
        string RemoveEqualCondition(string query, FieldCondition condition)
        {
            var target = new ConditionExpression(_ConditionRegex.Match(QueryBuilder.GetExactMatchQuery(condition.FieldName, condition.ToStringValue)));
            var matches = _ConditionRegex.Matches(query).Cast<Match>().ToList();
            var index = matches.FindIndex(m =>
            {
                var expression = new ConditionExpression(m);
                return !expression.IsNegated && expression.Identifier == target.Identifier && expression.Operator == target.Operator && expression.Value == target.Value;
            });
            if (index < 0)
                return query;

            // Front parentheses, condition, rear parentheses and the operator that follows.
            var parts = matches.Select(m => new[] { m.Groups[1].Value, query.Substring(m.Groups[2].Success ? m.Groups[2].Index : m.Groups[3].Index, m.Groups[5].Index + m.Groups[5].Length - (m.Groups[2].Success ? m.Groups[2].Index : m.Groups[3].Index)), m.Groups[6].Value, m.Groups[7].Value }).ToList();
            var removed = parts[index];
            parts.RemoveAt(index);
            var paired = Math.Min(removed[0].Count(c => c == '('), removed[2].Length);
            var front = removed[0].Substring(0, removed[0].Length - paired);
            var rear = removed[2].Substring(paired);
            if (rear.Length > 0 || index == parts.Count)
            {
                if (index > 0)
                {
                    parts[index - 1][2] += rear;
                    parts[index - 1][3] = removed[3];
                }
            }
            else
            {
                parts[index][0] = front + parts[index][0];
            }
            return string.Concat(parts.Select(p => p[0] + p[1] + p[2] + (p[3].Length > 0 ? " " + p[3] + " " : string.Empty))).Trim();
        }

        void SetQuery(string query)
        {
            Query = query;
            AddNewQueryToHistory(query);
            ApplyQuery();
        }

        /// <summary>
        /// Filters the rows with the query and the time selection, and rebuilds the statistics.
        /// </summary>
        void ApplyQuery()
        {
            var view = LogDataSource as DataView;
            if (view == null)
                return;
            DateTime from, to;
            TimeSelectionViewModel.GetTimeRange(out from, out to);
            var conditions = new List<string>();
            if (!string.IsNullOrWhiteSpace(Query))
                conditions.Add(string.Format("({0})", Query));
            if (from != DateTime.MinValue)
                conditions.Add(string.Format(CultureInfo.InvariantCulture, "[EventTime] >= #{0:MM/dd/yyyy HH:mm:ss}#", from));
            if (to != DateTime.MaxValue)
                conditions.Add(string.Format(CultureInfo.InvariantCulture, "[EventTime] < #{0:MM/dd/yyyy HH:mm:ss}#", to));
            view.RowFilter = string.Join(" AND ", conditions);

            FieldStatisticsViewModel.BuildStatistics();
            FieldStatisticsViewModel.EndBuildStatistics();
            WriteStage(string.Empty);
        }

        public void PreviousSearch()
        {
            MoveToSearch(IPrevious.Value);
        }

        public bool CanPreviousSearch()
        {
            return IsPrevious;
        }

        public void NextSearch()
        {
            MoveToSearch(INext.Value);
        }

        public bool CanNextSearch()
        {
            return IsNext;
        }

        /// <summary>
        /// Applies again the search at that place of the history.
        /// </summary>
        public void MoveToSearch(int index)
        {
            UpdateHistoryPosition(index);
            Query = SearchHistory[index];
            ApplyQuery();
        }
        #endregion

        #region Navigation
        public void GoToNext(IRowFilter filter)
        {
            GoTo(filter, 1);
        }

        public void GoToPrevious(IRowFilter filter)
        {
            GoTo(filter, -1);
        }

        /// <summary>
        /// Moves the current row, step by step from it, to the first row the filter accepts.
        /// </summary>
        void GoTo(IRowFilter filter, int step)
        {
            var view = LogDataSource as DataView;
            if (view == null || filter == null)
                return;
            var index = CurrentItem == null ? (step > 0 ? -1 : view.Count) : ((IList)view).IndexOf(CurrentItem);
            for (index += step; index >= 0 && index < view.Count; index += step)
            {
                if (filter.FilterRow((LogDataRow)view[index].Row))
                {
                    CurrentItem = view[index];
                    return;
                }
            }
        }

        /// <summary>
        /// Selects that time range; ZoomOut returns to the selection before.
        /// </summary>
        public void ZoomIn(DateTime from, DateTime to)
        {
            _ZoomHistory.Push(Tuple.Create(TimeSelectionViewModel.TimeSelectionMode, TimeSelectionViewModel.From, TimeSelectionViewModel.To));
            TimeSelectionViewModel.From = from;
            TimeSelectionViewModel.To = to;
            TimeSelectionViewModel.TimeSelectionMode = TimeSelectionModes.FromTo;
        }

        public void ZoomOut()
        {
            if (_ZoomHistory.Count == 0)
                return;
            var previous = _ZoomHistory.Pop();
            TimeSelectionViewModel.From = previous.Item2;
            TimeSelectionViewModel.To = previous.Item3;
            TimeSelectionViewModel.TimeSelectionMode = previous.Item1;
        }
        #endregion

        public void ShowAbout()
        {
            this.GetService<IDialogService>("AboutView").ShowDialog(MessageButton.OK, "About", AboutControlViewModel.Create());
        }
    }
}
