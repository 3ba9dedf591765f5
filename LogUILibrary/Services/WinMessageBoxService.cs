/*
 * Shows message boxes through the WPF MessageBox for both its own interface and the DevExpress
 * IMessageBoxService, casting the DevExpress button, icon and result enums to and from the WPF
 * ones.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using System.Windows;

namespace LogUILibrary.Services
{
    public class WinMessageBoxService : ServiceBase, IWinMessageBoxService, IMessageBoxService
    {
        /// <summary>
        /// Both members are explicit interface implementations, so callers reach them only through
        /// one of the two interfaces.
        /// </summary>
        MessageBoxResult IWinMessageBoxService.Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }

        /// <summary>
        /// The message box enums share their values with the WPF ones.
        /// </summary>
        MessageResult IMessageBoxService.ShowMessage(string messageBoxText, string caption, MessageButton button, MessageIcon icon)
        {
            return (MessageResult)MessageBox.Show(messageBoxText, caption, (MessageBoxButton)button, (MessageBoxImage)icon);
        }
    }
}
