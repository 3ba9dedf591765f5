using System.Windows.Controls;

namespace LogUILibrary.Views
{
    /// <summary>
    /// The list editor of a ListBoxViewModel.
    /// </summary>
    public partial class ListBoxView : UserControl
    {
        public ListBoxView()
        {
            InitializeComponent();
        }
    }
}
