/*
 * Declares the contract for showing a WPF message box and returning the button the user chose.
 */
using System.Windows;

namespace LogUILibrary.Services
{
    public interface IWinMessageBoxService
    {
        MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
    }
}
