/*
 * Holds the view-model logic for a log viewer UI. HistoryViewModel keeps a back/forward search
 * history: a list of query strings, a current index iSearch, and one SearchHistoryItem per entry.
 * Derived classes call AddNewQueryToHistory or UpdateHistoryPosition, and both raise change
 * notifications. Each item listens for the "iSearch" notification to bold itself when it is
 * current. ListBoxViewModel is a DevExpress POCO that edits a string list through an
 * "EditValueService" dialog. TimeSelectionViewModel turns a time-filter mode plus From, To and
 * TimeLength into an actual range and a description, writing every change back into the
 * DefaultTimeSelection it was given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Windows;

namespace LogUILibrary.ViewModels
{
	public class HistoryViewModel : ViewModelBase
	{
		#region Construction

		public HistoryViewModel() {
			SearchHistory = new List<string>();
			SearchHistoryItems = new ObservableCollection<SearchHistoryItem>();
			iSearch = 0;
		}

		#endregion

		#region Properties : Search History

		/// <summary>
		/// Entries are ordered oldest first. After an add, the last entry is the current search,
		/// and going back only moves iSearch without trimming.
		/// </summary>
		public List<string> SearchHistory { get; set; }
		/// <summary>
		/// Runs parallel to SearchHistory: each item stores the index of its query and is
		/// subscribed to this view model's PropertyChanged.
		/// </summary>
		public ObservableCollection<SearchHistoryItem> SearchHistoryItems { get; set; }

	// current search index into the search history
	public int iSearch { get; set; }

		public string Previous
		{
			get
			{
				// Yields null when there is no earlier entry. For example, iSearch = 0 gives i =
				// -1, and an empty history fails the Count check.
				int i = iSearch - 1;
				if( i>=0 && i<SearchHistory.Count ) {
					return SearchHistory[i];
				} else {
					return null;
				}
			}
		}
		public int? IPrevious
		{
			get
			{
				int i = iSearch - 1;
				if( i>=0 && i<SearchHistory.Count ) {
					return i;
				} else {
					return null;
				}
			}
		}
		public string Next
		{
			get
			{
				// Example: with three entries and iSearch = 1, Next is entry 2. At iSearch = 2 it
				// is null.
				int i = iSearch + 1;
				if( i>=0 && i<SearchHistory.Count ) {
					return SearchHistory[i];
				} else {
					return null;
				}
			}
		}
		public int? INext
		{
			get
			{
				int i = iSearch + 1;
				if( i>=0 && i<SearchHistory.Count ) {
					return i;
				} else {
					return null;
				}
			}
		}
		public bool IsPrevious
		{
			get
			{
				return IPrevious.HasValue;
			}
		}
		public bool IsNext
		{
			get
			{
				return INext.HasValue;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Drops every entry after the current one before a new query is appended. Example: history
		/// [a,b,c] with iSearch = 1 removes c, leaving [a,b].
		/// </summary>
		protected void RemoveEndHistory(int iExistingSearch) {
			// if iSearch is at the end, then don't need to fix previous searches or current search history
			if( iSearch<SearchHistory.Count-1 ) {
				// The range starts just past iSearch and runs to the end. Its count is
				// Count-iSearch-1, which is positive because of the guard above.
				SearchHistory.RemoveRange(iSearch+1,SearchHistory.Count-iSearch-1);
			}

			// fix search history controller to remove searches after current search because they will now be invalid
			foreach( var si in SearchHistoryItems.Where(x=>x.ISearch>iExistingSearch).ToArray() ) {
				SearchHistoryItems.Remove(si);
				PropertyChanged -= si.SearchPropertyChanged;
			}
		}

		protected void AddNewQueryToHistory(string query) {
			// A query equal to the current entry is not added again. The Count check comes first
			// so that indexing an empty list is never attempted.
			if( SearchHistory.Count==0 || SearchHistory[iSearch]!=query ) {
				RemoveEndHistory(iSearch);

				// add new search
				SearchHistory.Add(query);
				// Example: [a,b] plus d gives [a,b,d] and iSearch = 2. The new item is built after
				// iSearch is set, so its initial IsCurrent = true is correct.
				iSearch = SearchHistory.Count-1;
				SearchHistoryItems.Add(new SearchHistoryItem(this,query,iSearch));
			} else {
				// requested re-search current query - ignore
				iSearch = SearchHistory.LastIndexOf(query, iSearch);
			}

			NotifyHistoryChange();
		}
		protected void UpdateHistoryPosition(int iExistingSearch) {
			iSearch = iExistingSearch;

			NotifyHistoryChange();
		}
		/// <summary>
		/// The lambda for iSearch raises the name "iSearch", which is the exact string
		/// SearchHistoryItem.SearchPropertyChanged compares against. The index-dependent properties
		/// are raised together because each is derived from iSearch.
		/// </summary>
		protected void NotifyHistoryChange() {
			RaisePropertyChanged(()=>Previous);
			RaisePropertyChanged(()=>Next);
			RaisePropertyChanged(()=>IPrevious);
			RaisePropertyChanged(()=>INext);
			RaisePropertyChanged(()=>IsPrevious);
			RaisePropertyChanged(()=>IsNext);
			RaisePropertyChanged(()=>iSearch);
		}

		#endregion
	}

	/// <summary>
	/// Represents one history entry for display. It stores its query and position and recomputes
	/// IsCurrent whenever the owning HistoryViewModel announces an iSearch change.
	/// </summary>
	public class SearchHistoryItem : ViewModelBase {
		private HistoryViewModel _SearchViewModel;
		private int _iSearch;
		private bool _IsCurrent = true;

		public SearchHistoryItem(HistoryViewModel searchViewModel,string query,int iSearch) {
			_SearchViewModel = searchViewModel;
			_SearchViewModel.PropertyChanged += SearchPropertyChanged;
			Query = query;
			_iSearch = iSearch;
		}
		public string Query { get; set; }

		public int ISearch {
			get { return _iSearch; }
			set { _iSearch = value; }
		}
		public bool IsCurrent {
			get { return _IsCurrent; }
		}

		internal void SearchPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if( e.PropertyName=="iSearch" ) {
				bool compare = _iSearch == _SearchViewModel.iSearch;
				// Notifications are raised only on an actual flip, so moving from entry 1 to entry
				// 2 updates just those two items.
				if( compare != _IsCurrent ) {
					_IsCurrent = compare;
					RaisePropertyChanged(()=>IsCurrent);
					// FontWeight is computed from IsCurrent, so its name has to be raised
					// alongside it.
					RaisePropertyChanged("FontWeight");
				}
			}
		}

		public FontWeight FontWeight { get { return IsCurrent ? FontWeights.Bold : FontWeights.Normal; } }
	}



	/// <summary>
	/// Builds a list editor for strings. Its instances must come from Create, because the
	/// constructor is protected and the DevExpress ViewModelSource subclass supplies parent view
	/// model and service support.
	/// </summary>
	public class ListBoxViewModel
	{
		// POCO - can't use base
		private readonly string[] _DefaultItemList;

		public string ItemDescription { get; set; }
		public string ItemName { get; set; }

		protected ListBoxViewModel(ObservableCollection<string> itemsList, string[] defaultItemList) {
			_DefaultItemList = defaultItemList;
			ItemList = itemsList;
		}

		/// <summary>
		/// The itemsList collection is used directly rather than copied, so edits here show up in
		/// whatever owns it.
		/// </summary>
		public static ListBoxViewModel Create(
			object parentViewModel,
			ObservableCollection<string> itemsList, string[] defaultItemList,
			string itemDescription,
			string itemName
		) {
			var result = DevExpress.Mvvm.POCO.ViewModelSource
				.Create(() => new ListBoxViewModel(itemsList, defaultItemList));
			((ISupportParentViewModel)result).ParentViewModel = parentViewModel;

			result.ItemDescription = itemDescription;
			result.ItemName = itemName;

			return result;
		}

		public ObservableCollection<string> ItemList { get; set; }
		public System.Collections.IList SelectedItems { get; set; }
		public int SelectedItemIndex { get; set; }

		public void AddItem() {
			string value = string.Empty;
			// The item is added only when the dialog returns OK. A cancelled edit leaves the list
			// unchanged.
			if( EditValue( string.Format("Add {0}",ItemDescription), ItemName, ref value ) ) {
				ItemList.Add(value);
			}
		}
		public void EditItem() {
			// The item is read by SelectedItemIndex, not from SelectedItems. CanEditItem only
			// checks that exactly one item is selected.
			string value = ItemList[SelectedItemIndex];
			if( EditValue( string.Format("Edit {0}",ItemDescription), ItemName, ref value ) ) {
				ItemList[SelectedItemIndex] = value;
			}
		}
		/// <summary>
		/// Opens the "EditValueService" dialog with a fresh EditValueViewModel. The service is
		/// looked up through this view model's services, with the parent view model set so lookup
		/// can reach it.
		/// </summary>
		public bool EditValue(string title,string valueType,ref string value) {
			var dialogService = this.GetService<IDialogService>("EditValueService");
			var vm = EditValueViewModel.Create();
			vm.Value = value;
			vm.ValueName = string.Format("{0}:",valueType);
			((ISupportParentViewModel)vm).ParentViewModel = this;
			bool result = dialogService.ShowDialog(
				MessageButton.OKCancel,
				title,
				vm
			) == MessageResult.OK;
			// value receives the dialog's text even when the result is not OK. Callers decide from
			// the return value whether to use it.
			value = vm.Value;
			return result;
		}
		public bool CanEditItem() {
			return SelectedItems!=null && ( SelectedItems.Count == 1 );
		}
		public void RemoveItems() {
			RemoveItemsFromCollection(ItemList,SelectedItems);
		}
		public static void RemoveItemsFromCollection(ObservableCollection<string> collection,System.Collections.IList itemsToRemove) {
			if( itemsToRemove == null ) return;
			var list = new List<string>();
			// The selection is copied first, so the removal loop never walks a list that may
			// change as items leave the collection. Each copied string removes only the first
			// equal entry.
			foreach( string s in itemsToRemove ) {
				list.Add(s);
			}
			foreach( var next in list ) {
				collection.Remove(next);
			}
		}
		public bool CanRemoveItems() {
			return SelectedItems!=null && ( SelectedItems.Count > 0 );
		}
		public void ClearItems() {
			ItemList.Clear();
		}
		public bool CanClearItems() {
			return ItemList!=null && ItemList.Count>0;
		}
		public void ResetDefaultItemList() {
			ItemList.Clear();
			// The list is cleared even when there are no defaults, so a reset with a null array
			// leaves it empty.
			if( _DefaultItemList==null ) return;
			foreach( string s in _DefaultItemList ) {
				ItemList.Add(s);
			}
		}
	}



	/// <summary>
	/// Edits the log time filter. Each setter stores into the shared DefaultTimeSelection and
	/// recomputes ActualFrom, ActualTo and TimeFrameDescription through GetTimeRange.
	/// </summary>
	public class TimeSelectionViewModel : ViewModelBase, LogUILibrary.Models.ITimeSelectionSettings
	{
		private const string STR_NoTimeFilter = "No time filter";
		private const string STR_TimeFilter = "Time filter";

		string _TimeFrameDescription;

		System.DateTime _ActualTo;
		System.DateTime _ActualFrom;

		LogUILibrary.Models.DefaultTimeSelection _DefaultTimeSelection;

		private System.DateTime _From;
		private System.DateTime _To;
		private System.TimeSpan _TimeLength;
		private LogUILibrary.Models.TimeSelectionModes _TimeSelectionMode;

		public TimeSelectionViewModel(LogUILibrary.Models.DefaultTimeSelection defaultTimeSelection) {
			_DefaultTimeSelection = defaultTimeSelection;

			// The mode is set first, then the values. Each setter writes the same value back into
			// defaultTimeSelection and refreshes the actual range, and the last call leaves the
			// final state.
			TimeSelectionMode = _DefaultTimeSelection.TimeSelectionMode;
			TimeLength = _DefaultTimeSelection.TimeLength;
			From = defaultTimeSelection.From;
			To = _DefaultTimeSelection.To;
			PredefinedTimeLengths = new[]{
				new PredefinedTimeSpan{ DisplayValue = "15 seconds", Value = new TimeSpan(0,0,15) },
				new PredefinedTimeSpan{ DisplayValue = "1 minute", Value = new TimeSpan(0,1,0) },
				new PredefinedTimeSpan{ DisplayValue = "5 minutes", Value = new TimeSpan(0,5,0) },
				new PredefinedTimeSpan{ DisplayValue = "15 minutes", Value = new TimeSpan(0,15,0) },
				new PredefinedTimeSpan{ DisplayValue = "1 hour", Value = new TimeSpan(1,0,0) },
				new PredefinedTimeSpan{ DisplayValue = "6 hour", Value = new TimeSpan(6,0,0) },
				new PredefinedTimeSpan{ DisplayValue = "1 day", Value = new TimeSpan(1,0,0,0) },
				new PredefinedTimeSpan{ DisplayValue = "7 days", Value = new TimeSpan(7,0,0,0) },
				new PredefinedTimeSpan{ DisplayValue = "30 days", Value = new TimeSpan(30,0,0,0) }
			};
		}

		#region Time change interface

		public System.DateTime From {
			get { return _From; }
			set {
				if( SetProperty(ref _From, value, () => From) ) {
					// interact with _DefaultTimeSelection
					_DefaultTimeSelection.From = _From;
					UpdateActualTimeFrame();
				}
			}
		}
		public System.DateTime To {
			get { return _To; }
			set {
				if( SetProperty(ref _To, value, () => To) ) {
					// interact with _DefaultTimeSelection
					_DefaultTimeSelection.To = _To;
					UpdateActualTimeFrame();
				}
			}
		}
		public System.TimeSpan TimeLength {
			get { return _TimeLength; }
			set {
				if( SetProperty(ref _TimeLength, value, () => TimeLength ) ) {
					// interact with _DefaultTimeSelection
					_DefaultTimeSelection.TimeLength = value;
					UpdateActualTimeFrame();
				}
			}
		}

		private void NotifyTimeModeChanges(LogUILibrary.Models.TimeSelectionModes timeSelectionMode) {
			switch( timeSelectionMode ) {
			case LogUILibrary.Models.TimeSelectionModes.NoFilter:
				RaisePropertyChanged(()=>NoFilterTimeMode );
				break;
			case LogUILibrary.Models.TimeSelectionModes.From:
				RaisePropertyChanged(()=>FromTimeMode );
				break;
			case LogUILibrary.Models.TimeSelectionModes.FromTo:
				RaisePropertyChanged(()=>FromToTimeMode );
				break;
			case LogUILibrary.Models.TimeSelectionModes.SinceTimePeriod:
				RaisePropertyChanged(()=>SinceTimePeriodTimeMode );
				break;
			case LogUILibrary.Models.TimeSelectionModes.FromTimePeriod:
				RaisePropertyChanged(()=>FromTimePeriodTimeMode );
				break;
			}
		}

		public LogUILibrary.Models.TimeSelectionModes TimeSelectionMode {
			get { return _TimeSelectionMode; }
			set {
				// Unchanged values return early, so no notifications and no write-back happen.
				if( _TimeSelectionMode==value ) return;
				var prevTimeSelectionMode = _TimeSelectionMode;
				// The visibility flags are captured before the change, so only the flags that
				// actually change raise notifications.
				bool prevIsTimeLengthVisible = IsTimeLengthVisible;
				bool prevIsFromVisible = IsFromVisible;

				_TimeSelectionMode = value;
				// Both the new and the previous radio property are raised, so one button reads
				// true and the other false.
				NotifyTimeModeChanges(_TimeSelectionMode);
				NotifyTimeModeChanges(prevTimeSelectionMode);
				RaisePropertyChanged( () => TimeSelectionMode );
				if( prevIsTimeLengthVisible!=IsTimeLengthVisible ) {
				RaisePropertyChanged( () => IsTimeLengthVisible );
				}
				if( prevIsFromVisible!=IsFromVisible ) {
					RaisePropertyChanged(()=>IsFromVisible);
				}

				// interact with _DefaultTimeSelection
				_DefaultTimeSelection.TimeSelectionMode = value;
				RaisePropertyChanged( () => TimeSelectionCaption );
				UpdateActualTimeFrame();
			}
		}

		public System.DateTime ActualFrom { get { return _ActualFrom; } set { SetProperty(ref _ActualFrom,value,()=>ActualFrom); } }
		public System.DateTime ActualTo { get { return _ActualTo; } set { SetProperty(ref _ActualTo,value,()=>ActualTo); } }

		private void UpdateActualTimeFrame() {
			System.DateTime actualFrom, actualTo;
			GetTimeRange( out actualFrom, out actualTo );
			ActualFrom = actualFrom;
			ActualTo = actualTo;

			// DateTime.MinValue and DateTime.MaxValue stand for an open start or end, and this
			// chain picks the wording from which ends are open. For example, From mode at 10:00
			// gives "From" followed by that time.
			if( ActualFrom == System.DateTime.MinValue && ActualTo == System.DateTime.MaxValue ) {
				TimeFrameDescription = STR_NoTimeFilter;
			} else if( ActualFrom != System.DateTime.MinValue && ActualTo == System.DateTime.MaxValue  ) {
				TimeFrameDescription = string.Format( "From {0}", ActualFrom );
			} else if( ActualFrom == System.DateTime.MinValue && ActualTo != System.DateTime.MaxValue  ) {
				TimeFrameDescription = string.Format( "To {0}", ActualTo );
			} else {
				TimeFrameDescription = string.Format( "From {0} to {1}", ActualFrom, ActualTo );
			}
		}

		public virtual string TimeSelectionCaption {
			get {
			if( TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.NoFilter )
				return STR_NoTimeFilter;
			else
				return STR_TimeFilter;
			}
		}

		public string TimeFrameDescription {
			get { return _TimeFrameDescription; }
			set { SetProperty( ref _TimeFrameDescription, value, ()=>TimeFrameDescription ); }
		}

		#endregion

	#region Radio buttons - horrible!

		public bool NoFilterTimeMode {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.NoFilter;
			}
			set {
				// Only a true value switches the mode. A false value is ignored, because
				// unchecking happens when another button's true value changes TimeSelectionMode.
				if( NoFilterTimeMode!=value && value ) {
					TimeSelectionMode = LogUILibrary.Models.TimeSelectionModes.NoFilter;
				}
		}
	}
		public bool FromTimeMode {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.From;
			}
			set {
				if( FromTimeMode!=value && value ) {
					TimeSelectionMode = LogUILibrary.Models.TimeSelectionModes.From;
				}
		}
	}
		public bool FromToTimeMode {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.FromTo;
			}
			set {
				if( FromToTimeMode!=value && value ) {
					TimeSelectionMode = LogUILibrary.Models.TimeSelectionModes.FromTo;
				}
		}
	}
		public bool SinceTimePeriodTimeMode {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.SinceTimePeriod;
			}
			set {
				if( SinceTimePeriodTimeMode!=value && value ) {
					TimeSelectionMode = LogUILibrary.Models.TimeSelectionModes.SinceTimePeriod;
				}
		}
	}
		public bool FromTimePeriodTimeMode {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.FromTimePeriod;
			}
			set {
				if( FromTimePeriodTimeMode!=value && value ) {
					TimeSelectionMode = LogUILibrary.Models.TimeSelectionModes.FromTimePeriod;
				}
			}
		}



		public bool IsTimeLengthVisible {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.SinceTimePeriod
					|| TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.FromTimePeriod;
			}
		}
		public bool IsFromVisible {
			get {
				return TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.From
					|| TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.FromTimePeriod
					|| TimeSelectionMode==LogUILibrary.Models.TimeSelectionModes.FromTo;
			}
		}
	#endregion

		/// <summary>
		/// Returns an open range by default and narrows it by mode. For example, FromTimePeriod
		/// with From = 10:00 and TimeLength = 1 hour gives 10:00 to 11:00. SinceTimePeriod uses
		/// DateTime.Now at the moment of the call.
		/// </summary>
		public void GetTimeRange(out System.DateTime from, out System.DateTime to) {
			from = System.DateTime.MinValue;
			to = System.DateTime.MaxValue;
			switch( TimeSelectionMode ) {
			case LogUILibrary.Models.TimeSelectionModes.NoFilter:
				break;
			case LogUILibrary.Models.TimeSelectionModes.From:
				from = From;
				break;
			case LogUILibrary.Models.TimeSelectionModes.FromTo:
				from = From;
				to = To;
				break;
			case LogUILibrary.Models.TimeSelectionModes.SinceTimePeriod:
				from = System.DateTime.Now - TimeLength;
				break;
			case LogUILibrary.Models.TimeSelectionModes.FromTimePeriod:
				from = From;
				to = From+TimeLength;
				break;
			}
		}

		public PredefinedTimeSpan[] PredefinedTimeLengths {
			get; private set;
		}
	}

	/// <summary>
	/// Pairs a label with a span for the TimeLength choices. The DisplayName attribute sets the
	/// column caption for DisplayValue.
	/// </summary>
	public class PredefinedTimeSpan {
		[System.ComponentModel.DisplayName( "Time period" )]
		public string DisplayValue { get; set; }
		public TimeSpan Value { get; set; }

		/// <summary>
		/// Returns the span in TimeSpan's format, for example 00:15:00 for the 15-minute entry, not
		/// the label.
		/// </summary>
		public override string ToString() {
			return Value.ToString();
		}
	}
}
