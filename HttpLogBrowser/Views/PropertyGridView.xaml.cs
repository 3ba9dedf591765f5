using System.Windows;

namespace HttpLogBrowser.Views
{
    /// <summary>
    /// Edits every property of its DataContext in a Windows Forms property grid.
    /// </summary>
    public partial class PropertyGridView : Window
    {
        public PropertyGridView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => Grid.SelectedObject = DataContext;
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
