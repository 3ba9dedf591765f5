/*
 * Contract a log viewer view model offers to other components: data source, field order, the
 * active filter, time zooming and current time, the query syntax, and commands to search, narrow,
 * extend a search, or step to matching rows.
 */
using System;
using System.Collections.Generic;

namespace EvtBaseLibrary.ViewModels
{
    public interface ILogViewerViewModel : IProgressNotification
    {
        SortedList<string, int> FieldOrder { get; }

        object LogDataSource { get; }

        IRowFilter Filter { get; set; }

        void ZoomIn(DateTime from, DateTime to);

        void ZoomOut();

        DateTime CurrentItemTime { get; }

        DateTime CurrentTime { get; set; }

        QueryBuilder QueryBuilder { get; }

        RelayCommand<IRowFilter> SearchCommand { get; }

        RelayCommand<IRowFilter> NarrowSearchCommand { get; }

        RelayCommand<IRowFilter> GoToPreviousCommand { get; }

        RelayCommand<IRowFilter> GoToNextCommand { get; }

        RelayCommand<IRowFilter> AddSearchCommand { get; }
    }
}
