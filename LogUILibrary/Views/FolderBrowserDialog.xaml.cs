using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LogUILibrary.Views
{
    /// <summary>
    /// A folder tree with OK and Cancel; sub folders are read when a folder is expanded.
    /// </summary>
    public partial class FolderBrowserDialog : Window
    {
        public FolderBrowserDialog()
        {
            InitializeComponent();
            foreach (var drive in Directory.GetLogicalDrives())
            {
                FolderTree.Items.Add(CreateItem(drive, drive));
            }
        }

        public string SelectedFolder { get; private set; }

        static TreeViewItem CreateItem(string header, string path)
        {
            var item = new TreeViewItem { Header = header, Tag = path };
            item.Items.Add(null);
            item.Expanded += (s, e) =>
            {
                if (item.Items.Count != 1 || item.Items[0] != null)
                    return;
                item.Items.Clear();
                try
                {
                    foreach (var folder in Directory.GetDirectories(path))
                    {
                        item.Items.Add(CreateItem(Path.GetFileName(folder), folder));
                    }
                }
                catch (IOException) { }
                catch (System.UnauthorizedAccessException) { }
            };
            return item;
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            var item = FolderTree.SelectedItem as TreeViewItem;
            if (item == null)
                return;
            SelectedFolder = (string)item.Tag;
            DialogResult = true;
        }
    }
}
