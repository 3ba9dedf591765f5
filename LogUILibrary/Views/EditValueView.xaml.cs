using System.Windows;

namespace LogUILibrary.Views
{
    /// <summary>
    /// Edits one value of an EditValueViewModel; OK closes it with DialogResult true.
    /// </summary>
    public partial class EditValueView : Window
    {
        public EditValueView()
        {
            InitializeComponent();
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
