// Stand-in for the service interfaces of DevExpress.Mvvm (not served by any registry): only the
// members that the program calls. The enum values match those of the WPF message box.
using System.Collections.Generic;

namespace DevExpress.Mvvm
{
    public enum MessageButton { OK = 0, OKCancel = 1 }

    public enum MessageResult { None = 0, OK = 1, Cancel = 2 }

    public enum MessageIcon { None = 0, Error = 16 }

    public interface IDialogService
    {
        MessageResult ShowDialog(MessageButton dialogButtons, string title, object viewModel);
    }

    public interface IMessageBoxService
    {
        MessageResult ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon);
    }

    public interface IFolderBrowserDialogService
    {
        string StartPath { get; set; }
        string ResultPath { get; }
        bool ShowDialog();
    }

    public interface IFileInfo
    {
        string DirectoryName { get; }
        string GetFullName();
    }

    public interface IOpenFileDialogService
    {
        string Filter { get; set; }
        IEnumerable<IFileInfo> Files { get; }
        bool ShowDialog(string directoryName);
    }
}
