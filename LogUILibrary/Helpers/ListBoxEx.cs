/*
 * Exposes a ListBox's multi-selection as the bindable SelectedItemsList dependency property; on
 * every SelectionChanged, the SelectedItems collection is assigned to it.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace LogUILibrary.Helpers
{
    public class ListBoxEx : ListBox
    {
        /// <summary>
        /// No change callback is registered, so setting SelectedItemsList from a binding does not
        /// change the selection; the flow runs only from the list box outward.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(ListBoxEx),
            new PropertyMetadata((PropertyChangedCallback)null));

        public ListBoxEx()
        {
            SelectionChanged += ListBoxEx_SelectionChanged;
        }

        void ListBoxEx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectedItemsList = SelectedItems;
        }

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }
    }
}
