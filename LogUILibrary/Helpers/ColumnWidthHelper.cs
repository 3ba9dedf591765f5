/*
 * Lets a GridColumn's width be bound through the attached Width property. Turning IsEnabled on
 * copies the column's ActualWidth into Width and subscribes to ActualWidth changes, so Width
 * follows every resize. Writing Width pushes the value into the column's own Width. ActualWidth is
 * copied with SetCurrentValue, which keeps any binding on Width in place.
 */
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.Windows;

namespace LogUILibrary.Helpers
{
    public class ColumnWidthHelper
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(ColumnWidthHelper),
            new FrameworkPropertyMetadata(IsEnabledPropertyChanged));
        public static void SetIsEnabled(GridColumn element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }
        public static bool GetIsEnabled(GridColumn element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }
        static void IsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            GridColumn gc = source as GridColumn;
            // Width is seeded even when IsEnabled turns false, and its change callback then writes
            // that width back to the column.
            gc.SetCurrentValue(ColumnWidthHelper.WidthProperty, gc.ActualWidth);
            DependencyPropertyDescriptor widthPropDes =
                DependencyPropertyDescriptor.
                    FromProperty(BaseColumn.ActualWidthProperty, typeof(GridColumn));
            // The handler is removed first, so it is added once, and only while IsEnabled is true.
            widthPropDes.RemoveValueChanged(gc, new System.EventHandler(ActualWidthChanged));
            if ((bool)e.NewValue)
                widthPropDes.AddValueChanged(gc, new System.EventHandler(ActualWidthChanged));
        }

        /// <summary>
        /// Runs on every ActualWidth change while IsEnabled is true; the sender is the column that
        /// was passed to AddValueChanged.
        /// </summary>
        static void ActualWidthChanged(object sender, System.EventArgs args)
        {
            GridColumn gc = sender as GridColumn;
            gc.SetCurrentValue(ColumnWidthHelper.WidthProperty, gc.ActualWidth);
        }

        public static readonly DependencyProperty WidthProperty =
          DependencyProperty.RegisterAttached("Width",
                                                typeof(double),
                                                typeof(ColumnWidthHelper),
                                                new FrameworkPropertyMetadata(WidthPropertyChanged));
        public static void SetWidth(GridColumn element, double value)
        {
            element.SetValue(WidthProperty, value);
        }
        public static double GetWidth(GridColumn element)
        {
            return (double)element.GetValue(WidthProperty);
        }

        /// <summary>
        /// Setting the column width may change ActualWidth, which writes it back into Width; once
        /// the two agree the value no longer changes and no further callback is raised.
        /// </summary>
        static void WidthPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            GridColumn gc = source as GridColumn;
            gc.Width = (double)e.NewValue;
        }
    }
}
