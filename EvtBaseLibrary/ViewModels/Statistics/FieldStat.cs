/*
 * View model for one field's value statistics. It keeps show/hide state for the whole element, its
 * data section and its chart section, each in its own PersistentCollapsableElement. Totals over
 * TotalValueStats are computed on first read and cached, so that list must be filled before
 * TotalStat or TotalStatNotNull is read. Pie chart and histogram visibility are kept opposite
 * through their paired setters. The DoHideShow methods either reveal a section together with the
 * element or hide just that section.
 */
using System.Collections.Generic;
using DevExpress.Mvvm;


namespace EvtBaseLibrary.ViewModels.Statistics
{
    /// <summary>
    /// Contains statistics for a single field grouped by value.
    /// That is for example stats for field EventLog:
    /// SystemLog: 33,21%
    /// ApplicationLog: 42,10%
    /// SecurityLog: 24,6%
    /// </summary>
    public class FieldStat : CollapsableElement
    {
        /// <summary>
        /// Created on the first read of SwitchChartCommand.
        /// </summary>
        RelayCommand<object> _SwitchChartCommand;

        public FieldStat(PersistentCollapsableElement persistentCollapsableElement, PersistentCollapsableElement dataSection, PersistentCollapsableElement chartSection) : base(persistentCollapsableElement)
        {
            ValueStats = new List<ValueStat>();
            _DataSection = dataSection;
            _ChartSection = chartSection;
            // Setting the pie chart visible also hides the histogram through the paired setters,
            // so a new instance starts with the pie chart showing.
            IsPieChartVisible = true;
        }

        #region Properties
        /// <summary>
        /// Field name
        /// </summary>
        public string Field { get; set; }

        /// <summary>
        /// Value + stat, with Null in the last position.
        /// It depends on this value or base on child value acoording to navigation
        /// </summary>
        public List<ValueStat> ValueStats { get; set; }
        
        /// <summary>
        /// This FullValueStats set remains untouched
        /// </summary>
        public List<ValueStat> FullValueStats { get; set; }

        /// <summary>
        /// Total value + stat. For example Fields: Ip old measure, value: stat.
        /// For Null special value, if present, is last item of the list
        /// </summary>
        public List<ValueStat> TotalValueStats { get; set; }

        /// <summary>
        /// Value + Stat, sorted by Stat descending for Pie chart
        /// </summary>
        public ValueStat[] NumericValueStats { get; set; }

        public bool IsChartVisible
        {
            get
            {
                return !IsChartHidden;
            }
            set
            {
                IsChartHidden = !value;
            }
        }

        public bool IsMoreValues
        {
            get
            {
                // Requires TotalValueStats to be set; more than 50 distinct values makes this
                // true.
                return TotalValueStats.Count > 50;
            }
        }

        #region Totals
        private void InitTotal()
        {
            _TotalStat = 0;
            _TotalStatNotNull = 0;
            // Example: entries with stats 10 and 5 plus a "Null" entry of 3 give TotalStat 18 and
            // TotalStatNotNull 15.
            foreach (var valueStat in TotalValueStats)
            {
                _TotalStat += valueStat.Stat;
                if (valueStat.Value != (object)"Null")
                    _TotalStatNotNull += valueStat.Stat;
            }
        }

        /// <summary>
        /// -1 means not yet computed. InitTotal fills both totals together, so reading either one
        /// computes the other. Neither is recomputed if TotalValueStats changes afterwards.
        /// </summary>
        int _TotalStat = -1;
        public int TotalStat
        {
            get
            {
                if (_TotalStat == -1)
                    InitTotal();
                return _TotalStat;
            }
        }

        /// <summary>
        /// It does not include null special value
        /// </summary>
        int _TotalStatNotNull = -1;
        public int TotalStatNotNull
        {
            get
            {
                if (_TotalStatNotNull == -1)
                    InitTotal();
                return _TotalStatNotNull;
            }
        }

        /// <summary>
        /// Counts every entry, including a Null entry if one is present.
        /// </summary>
        public int DifferentValues
        {
            get
            {
                return TotalValueStats.Count;
            }
        }
        #endregion
        #endregion

        #region Features
        /// <summary>
        /// Extends the base setter so that the chart and data labels, which also depend on the
        /// element's hidden state, refresh when that state changes.
        /// </summary>
        public override bool IsHidden
        {
            get
            {
                return base.IsHidden;
            }
            set
            {
                // The early return keeps the extra label notifications from firing when nothing
                // changes.
                if (base.IsHidden == value)
                    return;

                base.IsHidden = value;

                RaisePropertyChanged(() => HideShowChart);
                RaisePropertyChanged(() => HideShowData);
            }
        }

        public bool IsChartHidden
        {
            get
            {
                // The state lives in the saved chart section.
                return _ChartSection.IsCollapsed;
            }
            set
            {
                if (_ChartSection.IsCollapsed == value)
                    return;

                // Writing through the persisted section also clears that section's IsAuto flag.
                _ChartSection.IsCollapsed = value;

                RaisePropertyChanged(() => IsChartVisible);
                RaisePropertyChanged(() => HideShowChart);
            }
        }

        public string HideShowChart
        {
            get
            {
                // Example: with the element shown and the chart shown this reads "Hide chart"; if
                // either is hidden it reads "Show chart".
                return !IsHidden && !IsChartHidden ? "Hide chart" : "Show chart";
            }
        }

        /// <summary>
        /// If either the element or the chart is hidden, both are made visible so the action always
        /// reveals the chart; otherwise only the chart section collapses and the element stays
        /// open.
        /// </summary>
        public void DoHideShowChart()
        {
            if (IsChartHidden || IsHidden)
            {
                IsVisible = true;
                IsChartVisible = true;
            }
            else
            {
                IsChartVisible = false;
            }
        }

        private readonly PersistentCollapsableElement _DataSection;
        private readonly PersistentCollapsableElement _ChartSection;

        public bool IsDataHidden
        {
            get
            {
                return _DataSection.IsCollapsed;
            }
            set
            {
                if (_DataSection.IsCollapsed == value)
                    return;

                _DataSection.IsCollapsed = value;

                // Raises its own change as well as the derived ones, since bindings may use either
                // form.
                RaisePropertyChanged(() => IsDataHidden);
                RaisePropertyChanged(() => IsDataVisible);
                RaisePropertyChanged(() => HideShowData);
            }
        }

        public bool IsDataVisible
        {
            get
            {
                return !IsDataHidden;
            }
            set
            {
                IsDataHidden = !value;
            }
        }

        public string HideShowData
        {
            get
            {
                return !IsHidden && !IsDataHidden ? "Hide data" : "Show data";
            }
        }

        /// <summary>
        /// Follows the same rule as DoHideShowChart, applied to the data section.
        /// </summary>
        public void DoHideShowData()
        {
            if (IsDataHidden || IsHidden)
            {
                IsVisible = true;
                IsDataVisible = true;
            }
            else
            {
                IsDataVisible = false;
            }
        }
        #endregion

        #region Capabilities
        ValueStat _SelectedItem;
        public ValueStat SelectedItem
        {
            get
            {
                return _SelectedItem;
            }
            set
            {
                SetProperty(ref _SelectedItem, value, () => SelectedItem);         //That allow to recall RaisePropertyChanged for all dependent properties
            }
        }

        bool _IsNumeric;
        public bool IsNumeric
        {
            get
            {
                return _IsNumeric;
            }
            set
            {
                SetProperty(ref _IsNumeric, value, () => IsNumeric);
            }
        }

        /// <summary>
        /// Backing field for IsHistogramVisible.
        /// </summary>
        bool _IsHistogramVisible;
        public bool IsPieChartVisible
        {
            get
            {
                return _IsPieChartVisible;
            }
            set
            {
                // The change check is what ends the mutual calls: setting pie to true sets
                // histogram to false, whose setter then sets pie to true again, finds no change
                // and stops.
                if (SetProperty(ref _IsPieChartVisible, value, () => IsPieChartVisible))                        //false is returned when values are equal
                    IsHistogramVisible = !_IsPieChartVisible;
            }
        }
        bool _IsPieChartVisible;

        public bool IsHistogramVisible
        {
            get
            {
                return _IsHistogramVisible;
            }
            set
            {
                if (SetProperty(ref _IsHistogramVisible, value, () => IsHistogramVisible))      //false is returned when values are equal
                    IsPieChartVisible = !_IsHistogramVisible;
            }
        }

        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        public ValueStat FirstValue
        {
            get
            {
                // Returns null rather than throwing when ValueStats is empty.
                return ValueStats.Count > 0 ? ValueStats[0] : null;
            }
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return Field;
        }
        #endregion

        public int FieldOrder { get; set; }

        #region Commands
        public RelayCommand<object> SwitchChartCommand
        {
            get
            {
                if (_SwitchChartCommand == null)
                    _SwitchChartCommand = new RelayCommand<object>(SwitchChart);
                return _SwitchChartCommand; 
            }
        }

        /// <summary>
        /// Flipping pie visibility also flips the histogram through the paired setters.
        /// </summary>
        void SwitchChart(object parameter)
        {
            IsPieChartVisible = !IsPieChartVisible;
        }
        #endregion

    }

}
