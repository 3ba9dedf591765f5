/*
 * Holds one column's settings: field name, display format, width, visibility and position.
 * ColumnWidth, IsVisible and VisibleIndex are set through SetProperty of the DevExpress
 * ViewModelBase, so bound views are told when they change. FieldName, DisplayFormat and
 * IsVisibleByDefault are plain properties that raise no notification.
 */
using System;
using DevExpress.Mvvm;

namespace HttpLogBrowser.ViewModels
{
    public class ColumnInfo : ViewModelBase
    {
        int _ColumnWidth;
        int _VisibleIndex;
        bool _IsVisible;

        public ColumnInfo()
        {
            // The field is set directly, so the default width of 100 raises no change
            // notification; IsVisible, by contrast, goes through its setter.
            _ColumnWidth = 100;
            IsVisible = true;
            IsVisibleByDefault = true;
        }

        public String FieldName { get; set; }
        public String DisplayFormat { get; set; }

        public int ColumnWidth
        {
            get
            {
                return _ColumnWidth;
            }
            set
            {
                SetProperty(ref _ColumnWidth, value, () => this.ColumnWidth);
            }
        }
        public bool IsVisibleByDefault { get; set; }

        // View.

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                SetProperty(ref _IsVisible, value, () => this.IsVisible);
            }
        }

        public int VisibleIndex
        {
            get
            {
                return _VisibleIndex;
            }
            set
            {
                SetProperty(ref _VisibleIndex, value, () => this.VisibleIndex);
            }
        }

        public override string ToString()
        {
            return FieldName;
        }

    }
}
