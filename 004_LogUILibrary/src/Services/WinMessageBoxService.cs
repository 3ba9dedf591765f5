using DevExpress.Mvvm.UI;
using System.Windows;

namespace LogUILibrary.Services
{
    /// <summary>
    /// The interface member is implemented explicitly, so Show can be called only through an
    /// IWinMessageBoxService reference.
    /// </summary>
    public class WinMessageBoxService : ServiceBase, IWinMessageBoxService
    {
        MessageBoxResult IWinMessageBoxService.Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
