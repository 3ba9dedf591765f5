/*
 * Computes per-field value statistics and a time histogram over the events in the log viewer's
 * data source, and exposes them to the view. BuildStatistics walks every row once, counting each
 * field's values into raw per-field tallies and each event's time into fixed-width time buckets.
 * EndBuildStatistics must run after it, since it reads those tallies and the event count, turns
 * them into percentages, top-value lists and numeric histograms, and splits fields into varying,
 * single-valued and all-null groups. Show/hide state per field is kept across rebuilds, and the
 * search and navigation commands are shared with the owning log viewer.
 */
namespace LogUILibrary.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using System.Threading;

	using EvtBaseLibrary;
	using EvtBaseLibrary.ViewModels;
	using EvtBaseLibrary.ViewModels.Statistics;

	using DevExpress.Mvvm;

	public  class FieldStatisticsViewModel :  ViewModelBase
	{
		/// <summary>
		/// Raw tallies keyed by field name: how many rows carried the field and a count per
		/// distinct text value. Cleared at the start of each BuildStatistics.
		/// </summary>
		Dictionary<string, RawFieldStat> _RawFieldStats = new Dictionary<string, RawFieldStat>();
		
		/// <summary>
		/// Every computed field statistic, filled by EndBuildStatistics in descending raw count
		/// order with ties broken by field name.
		/// </summary>
		public List<FieldStat> _FieldStatistics = new List<FieldStat>();
		private string _CurrentCursorTimeText;
		private DateTime _CurrentCursorTime;
		private int _EventCount;
		/// <summary>
		/// Time buckets being filled during a build; published through TimeStatistics only once
		/// counting is done.
		/// </summary>
		private TimeStat[] _TimeStatisticsTemp;
		private TimeSpan _TimeUnit;
		private enum TimeUnitType { Day, Hour, Min, TenSec };
		private TimeUnitType _TimeUnitLevel;
		/// <summary>
		/// Collapse state keyed by field name and by field name plus "/Chart" or "/Data". It is
		/// never cleared, so a user's choices survive later rebuilds.
		/// </summary>
		private SortedList<string, PersistentCollapsableElement> _FieldStatsVisibility =
			new SortedList<string, PersistentCollapsableElement>();

		public FieldStatisticsViewModel(ILogViewerViewModel mainWindowViewModel)
		{
			LogViewerViewModel = mainWindowViewModel;

			FieldStatistics = new List<FieldStat>();

			HideStatisticCommand = new RelayCommand<FieldStat>(HideStatistic);
			HideStatisticChartCommand = new RelayCommand<FieldStat>(HideStatisticChart);
			HideStatisticDataCommand = new RelayCommand<FieldStat>(HideStatisticData);

			ExpandStatisticCommand = new RelayCommand<FieldStat>(ExpandStatistics);
			ExpandStatisticChartCommand = new RelayCommand<FieldStat>(ExpandStatisticsChart);
			ExpandStatisticDataCommand = new RelayCommand<FieldStat>(ExpandStatisticsData);

			ZoomInCommand = new RelayCommand<object>(ZoomIn);
			ZoomOutCommand = new RelayCommand<object>(ZoomOut);

			// These four commands are the log viewer's own instances, so invoking them from the
			// statistics view acts on the main viewer.
			NarrowSearchCommand = LogViewerViewModel.NarrowSearchCommand;
			GoToNextCommand = LogViewerViewModel.GoToNextCommand;
			GoToPreviousCommand = LogViewerViewModel.GoToPreviousCommand;
			AddSearchCommand = LogViewerViewModel.AddSearchCommand;

			ExcludedFields = new HashSet<string>();
		}

		public ILogViewerViewModel LogViewerViewModel { get; private set; }

		/// <summary>
		/// Nulls every published list and notifies the view. The name sets are cleared but raise no
		/// notification.
		/// </summary>
		public void ResetStatistics()
		{
			FieldStatistics = null;
			FullFieldStatistics = null;
			TimeStatistics = null;
			SingleValueFields = null;
			SingleValueFieldNames = null;
			NullValueFields = null;
			NullValueFieldNames = null;
			RaisePropertyChanged(() => FieldStatistics);
			RaisePropertyChanged(() => FullFieldStatistics);
			RaisePropertyChanged(() => TimeStatistics);
			RaisePropertyChanged(() => SingleValueFields);
			RaisePropertyChanged(() => NullValueFields);
		}

		public HashSet<string> ExcludedFields { get; set; }

		static IBaseEvent GetWinEvent(object row)
		{
			// Accepts either an event object or a DataRowView wrapping one. Anything else fails
			// the cast and throws InvalidCastException.
			return (row as IBaseEvent) ?? (((DataRowView)row).Row as IBaseEvent);
		}

		public void BuildStatistics()
		{
			var t0 = DateTime.Now;

			// build statistics
			var srcData = LogViewerViewModel.LogDataSource as System.Collections.IList;
			if (srcData == null)
			{
				var srcDataEx = LogViewerViewModel.LogDataSource as IListSource;
				if (srcDataEx != null)
					srcData = srcDataEx.GetList();
			}
			if (srcData == null)
				return;
			_EventCount = srcData.Count;

			_RawFieldStats.Clear();

			if (_EventCount == 0)
				return;

			// build time chart
			IBaseEvent minEvent = GetWinEvent(srcData[0]);
			IBaseEvent maxEvent = GetWinEvent(srcData[srcData.Count - 1]);

			// The span is the first row's time minus the last row's time, which makes it positive
			// when rows are ordered newest first. A single row gives a zero span.
			TimeLength = srcData.Count > 1 ? minEvent.EventTime - maxEvent.EventTime : TimeSpan.Zero;
			_TimeUnitLevel = GetStatTimeUnitId(TimeLength);
			_TimeUnit = GetStatTimeUnit(TimeLength);
			DateTime maxDate = srcData.Count > 0 ? maxEvent.EventTime : DateTime.MinValue;
			// The bucket origin is the last row's time floored to a whole time unit.
			MinDate = RoundDateTime(maxDate, _TimeUnit);

			// Bucket count is the whole units from the origin to the first row's time plus two.
			// Example: 10-second unit, last row 12:00:07, first row 12:00:45 gives an origin of
			// 12:00:00, 45/10 = 4, plus 2 = 6 buckets starting at 12:00:00, 12:00:10 … 12:00:50.
			int tickOffset = (int)((minEvent.EventTime - MinDate).Ticks / _TimeUnit.Ticks) + 2;
			_TimeStatisticsTemp = new TimeStat[tickOffset];
			for (int i = 0; i < _TimeStatisticsTemp.Length; i++)
			{
				_TimeStatisticsTemp[i] = new TimeStat();
				_TimeStatisticsTemp[i].Time = MinDate + new TimeSpan(_TimeUnit.Ticks * (long)i);
			}

			LogViewerViewModel.CurrentTotalPercent = 0;
			// Single pass over all rows. Null values and DBNull are both passed as null, which
			// AddStats records as the text "Null".
			for (int i = 0; i < srcData.Count; i++)
			{
				var row = GetWinEvent(srcData[i]);

				if (row != null)
				{
					for (int j = 0; j < row.FieldCount; j++)
					{
						string fieldName = row.GetFieldName(j);
						object fieldValue = row.GetValue(j);

						if (!ExcludedFields.Contains(fieldName))
							AddStats(fieldName, fieldValue is System.DBNull || fieldValue == null ? null : fieldValue.ToString());
					}

					AddTimeStatistic(row.EventTime);

					// pas sur que ce soit la bonne methode...
					LogViewerViewModel.CurrentTotalPercent = i * 100 / srcData.Count;
				}
			}

			LogViewerViewModel.CurrentTotalPercent = 100;

			// The extra bucket guarantees at least two entries. The last one is overwritten with
			// the count of the one before it.
			_TimeStatisticsTemp[_TimeStatisticsTemp.Length - 1].Stat = _TimeStatisticsTemp[_TimeStatisticsTemp.Length - 2].Stat;

			TimeStatistics = _TimeStatisticsTemp;
			RaisePropertyChanged(() => TimeStatistics);

			double duration = (DateTime.Now - t0).TotalSeconds;
			TraceEx.WriteLine("Statistics built in {0:00.00} s   ({1:00.00} rows/s)", duration, srcData.Count / duration);
		}

		public void EndBuildStatistics()
		{
			// calcul les vraies stats
			_FieldStatistics.Clear();

			// Fields are processed most frequent first, which fixes the order of _FieldStatistics.
			foreach (var stat in _RawFieldStats.Values.OrderByDescending(x => x.Count).ThenBy(x => x.Field))
				AddFieldStatistic(stat.Field);

			// Only fields that vary or are missing from some rows are listed, capped at 50.
			// Without a configured field order the most populated non-null fields come first;
			// otherwise the configured order is used. Both break ties by fewer distinct values.
			if (LogViewerViewModel.FieldOrder == null)
				FullFieldStatistics = _FieldStatistics.Where(x => x.DifferentValues > 1 || x.TotalStat < _EventCount).OrderByDescending(x => x.TotalStatNotNull).ThenBy(x => x.DifferentValues).Take(50).ToList();
			else
				FullFieldStatistics = _FieldStatistics.Where(x => x.DifferentValues > 1 || x.TotalStat < _EventCount).OrderBy(x => x.FieldOrder).ThenBy(x => x.DifferentValues).Take(50).ToList();

			// The compact list shown by default is the first 20 of the full list.
			FieldStatistics = FullFieldStatistics.Take(20).ToList();

			// A field with a single value present in every row is constant. It counts as
			// single-valued unless that value is the "Null" marker, in which case it goes to the
			// null list below.
			SingleValueFields = _FieldStatistics.Where(x => x.DifferentValues <= 1 && x.TotalStat >= _EventCount && x.FirstValue.Value != "Null").ToList();
			SingleValueFieldNames = new SortedSet<string>();
			foreach (var fs in SingleValueFields)
				SingleValueFieldNames.Add(fs.Field);

			NullValueFields = _FieldStatistics.Where(x => x.DifferentValues <= 1 && x.TotalStat >= _EventCount && x.FirstValue.Value == "Null").ToList();
			NullValueFieldNames = new SortedSet<string>();
			foreach (var fs in NullValueFields)
				NullValueFieldNames.Add(fs.Field);

			LogViewerViewModel.WriteStage("Displaying statistics");
			Thread.Sleep(100);
			RaisePropertyChanged(() => FieldStatistics);
			RaisePropertyChanged(() => FullFieldStatistics);
			RaisePropertyChanged(() => SingleValueFields);
			RaisePropertyChanged(() => NullValueFields);
		}

		/// <summary>
		/// Reads the column by name and counts it only when it holds a string. Any other type,
		/// including DBNull, is counted as null.
		/// </summary>
		void AddStats(string fieldName, DataRow row)
		{
			AddStats(fieldName, row[fieldName] is string ? (string)row[fieldName] : null);
		}

		void AddStats(string fieldName, object row)
		{
			// Reads the property by reflection. A field name with no matching public property
			// makes GetProperty return null, and the call then throws NullReferenceException.
			var value = row.GetType().GetProperty(fieldName).GetValue(row, null);
			AddStats(fieldName, value != null ? value.ToString() : null);
		}

		void AddStats(string fieldName, BaseEvent row)
		{
			object value = row[fieldName];
			AddStats(fieldName, value != null ? value.ToString() : null);
		}

		/// <summary>
		/// Core counter that every overload ends in. It creates the field's entry on first sight,
		/// maps null to "Null", then bumps the field's row count and the per-value count.
		/// </summary>
		void AddStats(string fieldName, string fieldValue)
		{
			int stat;
			RawFieldStat fieldStat;
			if (!_RawFieldStats.TryGetValue(fieldName, out fieldStat))
			{
				fieldStat = new RawFieldStat() { Field = fieldName };
				_RawFieldStats.Add(fieldName, fieldStat);
			}

			if (fieldValue == null)
				fieldValue = "Null";

			fieldStat.Count++;

			if (fieldStat.ValueStats.TryGetValue(fieldValue, out stat))
			{
				fieldStat.ValueStats[fieldValue]++;
			}
			else
			{
				fieldStat.ValueStats.Add(fieldValue, 1);
			}
		}

		#region TimeChart

		public TimeSpan TimeLength { get; private set; }
		public DateTime MinDate { get; private set; }
		/// <summary>
		/// End of the chart's range: origin plus span plus one unit, so the newest bucket is fully
		/// covered.
		/// </summary>
		public DateTime MaxDate { get { return MinDate + TimeLength + _TimeUnit; } }

		public TimeStat[] TimeStatistics { get; set; }

		private void AddTimeStatistic(DateTime eventTime)
		{
			// Bucket index is whole units since the first bucket's time. Example: 10-second unit,
			// origin 12:00:00, event 12:00:37 goes to index 3. Indexes past the end are logged and
			// dropped.
			int index = (int)((eventTime - _TimeStatisticsTemp[0].Time).Ticks / _TimeUnit.Ticks);

			if (index < _TimeStatisticsTemp.Length)
				_TimeStatisticsTemp[index].Stat++;
			else
				TraceEx.WriteLine(string.Format("Invalid time statistic {0}/{1}", index, _TimeStatisticsTemp.Length));
		}

		#endregion

		#region FieldStats

		public List<FieldStat> SingleValueFields { get; private set; }
		public List<FieldStat> NullValueFields { get; private set; }
		public SortedSet<string> SingleValueFieldNames { get; private set; }
		public SortedSet<string> NullValueFieldNames { get; private set; }

		public List<FieldStat> FieldStatistics { get; private set; }
		public List<FieldStat> FullFieldStatistics { get; private set; }
		/// <summary>
		/// Returns the stored element for the key, creating it on first request from the supplied
		/// default or a new element. Later calls ignore the default.
		/// </summary>
		public PersistentCollapsableElement GetPersistentFieldStatVisibility(string fieldName, PersistentCollapsableElement defaultfieldStatVisibility = null)
		{
			PersistentCollapsableElement fieldStatVisibility;
			if (!_FieldStatsVisibility.TryGetValue(fieldName, out fieldStatVisibility))
			{
				fieldStatVisibility = defaultfieldStatVisibility ?? new PersistentCollapsableElement();
				_FieldStatsVisibility.Add(fieldName, fieldStatVisibility);
			}

			return fieldStatVisibility;
		}

		private static double GetHistogramResolution(double rangeLength)
		{
			// define histo resolution to about 200 values
			// as a 1, 2 or 5 multiple of a power of 10
			double res = rangeLength / 200.0;
			double div = Math.Log10(res);
			double power = div - (long)div;
			if (power < Math.Log10(2))
				res = Math.Pow(10, (long)div);
			else if (power < Math.Log10(5))
				res = Math.Pow(10, (long)div) * 2;
			else
				res = Math.Pow(10, (long)div) * 5;

			return res;
		}

		/// <summary>
		/// Percent is on a 0–100 scale. The lower bound becomes the first sorted value where the
		/// cumulative share passes 1 percent, and the upper bound the first value from the top
		/// where it passes 2 percent. This trims outliers from the histogram range.
		/// </summary>
		private static void AdjustHistogramMinMax(FieldStat fieldStatistic)
		{
			double stat = 0;
			for (int i = 0; i < fieldStatistic.NumericValueStats.Length; i++)
			{
				stat += fieldStatistic.NumericValueStats[i].Percent;
				if (stat > 1.0)
				{
					fieldStatistic.MinValue = fieldStatistic.NumericValueStats[i].NumericValue;
					break;
				}
			}
			stat = 0;
			for (int i = fieldStatistic.NumericValueStats.Length - 1; i >= 0; i--)
			{
				stat += fieldStatistic.NumericValueStats[i].Percent;
				if (stat > 2.0)
				{
					fieldStatistic.MaxValue = fieldStatistic.NumericValueStats[i].NumericValue;
					break;
				}
			}
		}

		private static void BuildHistogram(FieldStat fieldStatistic)
		{
			// build histogram
			fieldStatistic.NumericValueStats = fieldStatistic.TotalValueStats.OrderBy(x => x.NumericValue).ToArray();
			AdjustHistogramMinMax(fieldStatistic);

			var range = fieldStatistic.MaxValue - fieldStatistic.MinValue;
			// A histogram is built only for a nonzero trimmed range with more than 10 distinct
			// values; otherwise IsHistogramVisible is not set here.
			if (range != 0 && fieldStatistic.TotalValueStats.Count > 10)
			{
				var histoResolution = GetHistogramResolution(range);
				// adjust histo bounds
				fieldStatistic.MinValue = (int)(fieldStatistic.MinValue / histoResolution) * histoResolution;
				fieldStatistic.MaxValue = (int)(fieldStatistic.MaxValue / histoResolution) * histoResolution;
				range = fieldStatistic.MaxValue - fieldStatistic.MinValue;
				var stepCount = (int)(range / histoResolution);
				fieldStatistic.NumericValueStats = new ValueStat[stepCount + 1];
				for (int i = 0; i < fieldStatistic.NumericValueStats.Length; i++)
				{
					fieldStatistic.NumericValueStats[i] = new ValueStat { Value = (fieldStatistic.MinValue + i * histoResolution).ToString(), Stat = 0 };
				}
				foreach (var valueStat in fieldStatistic.TotalValueStats)
				{
					// Values outside the trimmed bounds fall outside the bucket array and are not
					// counted. Example: with min 0 and resolution 5, the value 7 lands in bucket
					// 1.
					var index = (int)((valueStat.NumericValue - fieldStatistic.MinValue) / histoResolution);
					if (index >= 0 && index < fieldStatistic.NumericValueStats.Length)
						fieldStatistic.NumericValueStats[index].Stat += valueStat.Stat;
				}
				fieldStatistic.IsHistogramVisible = true;
			}

		}

		void AddFieldStatistic(string fieldName)
		{
			// The defaults apply only the first time a field is seen: the section starts expanded
			// in auto mode, the chart collapsed and the data expanded.
			var fieldStatVisibility = GetPersistentFieldStatVisibility(fieldName, new PersistentCollapsableElement() { IsCollapsed = false, IsAuto = true });
			var fieldChartVisibility = GetPersistentFieldStatVisibility(fieldName + "/Chart", new PersistentCollapsableElement() { IsCollapsed = true, IsAuto = false });
			var fieldDataVisibility = GetPersistentFieldStatVisibility(fieldName + "/Data", new PersistentCollapsableElement() { IsCollapsed = false, IsAuto = false });

			int order = 0;
			// With a configured order, fields missing from it get 10000 so they sort after every
			// listed field. Without one, every field gets 0.
			if (LogViewerViewModel.FieldOrder != null && !LogViewerViewModel.FieldOrder.TryGetValue(fieldName, out order))
				order = 10000;

			FieldStat fieldStatistic = new FieldStat(fieldStatVisibility, fieldDataVisibility, fieldChartVisibility) { Field = fieldName, FieldOrder = order };

			RawFieldStat stat;
			if (_RawFieldStats.TryGetValue(fieldName, out stat))
			{
				// In auto mode the section collapses when the field has more than 5 distinct
				// values. This is recomputed on every build until the user sets it.
				if (fieldStatVisibility.IsAuto)
				{
					fieldStatVisibility.IsCollapsed = stat.ValueStats.Count > 5;
					fieldStatVisibility.IsAuto = true;
				}

				// limit values to consider
				foreach (var row in stat.ValueStats)
				{
					// The "Microsoft-Windows-" prefix is stripped for display. Each raw value
					// still stays a separate entry, even if two of them end up with the same text.
					var value = row.Key.Replace("Microsoft-Windows-", string.Empty);
					fieldStatistic.ValueStats.Add(new ValueStat { FieldName = fieldName, Value = value, Stat = row.Value });
				}

				// A field is numeric only if every one of its values is numeric; one non-numeric
				// value disables the histogram.
				fieldStatistic.IsNumeric = true;
				foreach (var row in fieldStatistic.ValueStats)
				{
					if (!row.IsNumeric)
					{
						fieldStatistic.IsNumeric = false;
						break;
					}
				}

				// TotalValueStats keeps this complete list. ValueStats is replaced below by a
				// filtered copy, so the two then differ.
				fieldStatistic.TotalValueStats = fieldStatistic.ValueStats;

				foreach (var row in fieldStatistic.TotalValueStats)
				{
					row.Percent = row.Stat * 100.0 / fieldStatistic.TotalStat;
				}

				fieldStatistic.FullValueStats = fieldStatistic.TotalValueStats.OrderByDescending(x => x.Stat).Take(50).ToList();

				// remove rare values
				double minPercent = 5.0;
				// Only values above 5 percent are shown individually. The rest of the top 50 are
				// merged into one virtual "Remaining values" entry; values beyond the top 50 are
				// not included in it.
				fieldStatistic.ValueStats = fieldStatistic.FullValueStats.Where(x => x.Percent > minPercent).ToList();
				
				var remainingStats = fieldStatistic.FullValueStats.Where(x => x.Percent <= minPercent).Sum(x => x.Stat);
				if (remainingStats > 0)
				{
					fieldStatistic.ValueStats.Add(new ValueStat { FieldName = fieldName, Value = "Remaining values", Stat = remainingStats, Percent = remainingStats * 100.0 / fieldStatistic.TotalStat, IsVirtual = true });
				}

				if (fieldStatistic.IsNumeric)
				{
					BuildHistogram(fieldStatistic);
				}

				_FieldStatistics.Add(fieldStatistic);
			}
		}
		public DateTime MaxVisibleTime { get; set; }
		public DateTime MinVisibleTime { get; set; }

		#endregion 

		private static TimeUnitType GetStatTimeUnitId(TimeSpan range)
		{

			// Picks the bucket width from the log's span: over a year uses days, over 30 days
			// hours, over one day minutes, otherwise 10 seconds. Example: a 2-day log gets minute
			// buckets, about 2880 of them.
			if (range > new TimeSpan(365, 0, 0, 0))
				return TimeUnitType.Day;
			else if (range > new TimeSpan(30, 0, 0, 0))
				return TimeUnitType.Hour;
			else if (range > new TimeSpan(1, 0, 0, 0))
				return TimeUnitType.Min;
			else
				return TimeUnitType.TenSec;
		}

		private static TimeSpan GetTimeUnit(TimeUnitType timeLimitType)
		{
			switch (timeLimitType)
			{
				case TimeUnitType.Day:
					return new TimeSpan(1, 0, 0, 0);
				case TimeUnitType.Hour:
					return new TimeSpan(0, 1, 0, 0);
				case TimeUnitType.Min:
					return new TimeSpan(0, 0, 1, 0);
				default:
				case TimeUnitType.TenSec:
					return new TimeSpan(0, 0, 0, 10);
			}
		}

		public static TimeSpan GetStatTimeUnit(TimeSpan range)
		{
			return GetTimeUnit(GetStatTimeUnitId(range));
		}

		public static DateTime RoundDateTime(DateTime dateTime, TimeSpan timeUnit)
		{
			// Floors to a whole multiple of the unit counted from tick zero. The result has
			// DateTimeKind.Unspecified.
			return new DateTime((dateTime.Ticks / timeUnit.Ticks ) * timeUnit.Ticks);
		}

		#region VisualActions

		#region HideStatistics

		public RelayCommand<FieldStat> HideStatisticCommand { get; set; }
		public RelayCommand<FieldStat> HideStatisticChartCommand { get; set; }
		public RelayCommand<FieldStat> HideStatisticDataCommand { get; set; }

		/// <summary>
		/// A null argument hides every listed field; a specific field toggles its own hidden flag.
		/// </summary>
		private void HideStatistic(FieldStat fieldStat)
		{
			if (fieldStat == null)
			{
				foreach (var row in FullFieldStatistics)
					row.IsHidden = true;
			}
			else
			{
				fieldStat.IsHidden = !fieldStat.IsHidden;
			}
		}
		private void HideStatisticChart(FieldStat fieldStat)
		{
			if (fieldStat == null)
			{
				foreach (var row in FullFieldStatistics)
					row.IsChartHidden = true;
			}
			else
			{
				fieldStat.DoHideShowChart();
			}
		}
		private void HideStatisticData(FieldStat fieldStat)
		{
			if (fieldStat == null)
			{
				foreach (var row in FullFieldStatistics)
					row.IsDataHidden = true;
			}
			else
			{
				fieldStat.DoHideShowData();
			}
		}
		#endregion

		#region ExpandStatistics

		public RelayCommand<FieldStat> ExpandStatisticCommand { get; set; }
		public RelayCommand<FieldStat> ExpandStatisticChartCommand { get; set; }
		public RelayCommand<FieldStat> ExpandStatisticDataCommand { get; set; }

		/// <summary>
		/// Only a null argument acts, showing every listed field. A specific field is left
		/// unchanged.
		/// </summary>
		private void ExpandStatistics(FieldStat fieldStat)
		{
			if (fieldStat == null)
			{
				foreach (var row in FullFieldStatistics)
					row.IsHidden = false;
			}
		}
		/// <summary>
		/// Showing every chart also unhides each field, so the chart is actually visible.
		/// </summary>
		private void ExpandStatisticsChart(FieldStat fieldStat)
		{
			if (fieldStat == null)
			{
				foreach (var row in FullFieldStatistics)
				{
					row.IsChartHidden = false;
					row.IsHidden = false;
				}
			}
		}
		private void ExpandStatisticsData(FieldStat fieldStat)
		{
			if (fieldStat == null)
			{
				foreach (var row in FullFieldStatistics)
				{
					row.IsDataHidden = false;
					row.IsHidden = false;
				}
			}
		}
		#endregion

		#region TimeSearch 

		public RelayCommand<object> ZoomInCommand { get; private set; }
		private void ZoomIn(object nothing)
		{
			// round visible time
			LogViewerViewModel.ZoomIn(RoundDateTime(MinVisibleTime, _TimeUnit), RoundDateTime(MaxVisibleTime, _TimeUnit) + _TimeUnit);
		}
		
		public RelayCommand<object> ZoomOutCommand { get; private set; }
		private void ZoomOut(object nothing)
		{
			LogViewerViewModel.ZoomOut();
		}

		public RelayCommand<IRowFilter> NarrowSearchCommand { get; private set; }

		public RelayCommand<IRowFilter> GoToPreviousCommand { get; private set; }
		public RelayCommand<IRowFilter> GoToNextCommand { get; private set; }
		public RelayCommand<IRowFilter> AddSearchCommand { get; private set; }

		#endregion


		#endregion 

		public DateTime CurrentCursorTime
		{
			get{return _CurrentCursorTime;}
			set
			{
				// Setting the same value returns early, so no redundant change notification is
				// raised.
				if (_CurrentCursorTime == value)
					return;

				_CurrentCursorTime = value;
				// DateTime.MinValue is the "no cursor" value and shows as empty text.
				CurrentCursorTimeText = (value != DateTime.MinValue)
					? value.ToString()
					: "";
				RaisePropertyChanged();
			}
		}

		public string CurrentCursorTimeText
		{
			get { return _CurrentCursorTimeText; }
			set
			{
				if (_CurrentCursorTimeText == value)
					return;

				_CurrentCursorTimeText = value;
				RaisePropertyChanged();
			}
		}
	}
}
