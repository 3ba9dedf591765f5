/*
 * Lets a DevExpress MVVM view model ask the user for a folder. Browse opens a Windows
 * folder-picker dialog owned by ParentWindow, starting in InitialFolder if one is set, and on OK
 * stores the chosen path in FolderPath. Callers set InitialFolder before calling Browse and read
 * FolderPath only after it returns true.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows;

namespace HttpLogBrowser {
    interface IFolderBrowseService {
        bool Browse();
        string InitialFolder { get; set; }
        string FolderPath { get; set; }
    }

    class FolderBrowseService : DevExpress.Mvvm.UI.ServiceBase, IFolderBrowseService {
        public Window ParentWindow {
            get { return (Window)GetValue(ParentWindowProperty); }
            set { SetValue(ParentWindowProperty, value); }
        }
        public static readonly DependencyProperty ParentWindowProperty =
            DependencyProperty.Register("ParentWindow", typeof(Window), typeof(FolderBrowseService), new PropertyMetadata(null));


        public bool Browse() {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            // A null, empty or whitespace-only InitialFolder leaves the dialog's own default
            // starting directory.
            if (!string.IsNullOrWhiteSpace(InitialFolder)) {
                dialog.InitialDirectory = InitialFolder;
            }
            if (dialog.ShowDialog(ParentWindow) == CommonFileDialogResult.Ok) {
                FolderPath = dialog.FileName;
                return true;
            } else {
                return false;
            }
        }
        public string InitialFolder { get; set; }
        public string FolderPath { get; set; }
    }
}
