/*
 * Maps between a DevExpress grid's list indices and its row handles in bindings: Convert turns an
 * index into a row handle, and ConvertBack turns a row handle back into an index, both using the
 * Grid set on the converter.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LogUILibrary.Converters
{
    public class DXRowHandleConverter : IValueConverter
    {
        public GridControl Grid { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negative values, and any value while Grid is unset, pass through unchanged.
            if ((int)value > -1 && Grid != null)
                return Grid.GetRowHandleByListIndex((int)value);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((int)value > -1 && Grid != null)
                return Grid.GetListIndexByRowHandle((int)value);
           return value;
        }
    }
}
