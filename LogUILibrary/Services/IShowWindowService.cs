/*
 * Declares the contract for opening a window or modal dialog for a view model, chosen either by a
 * window type name or by the view model alone.
 */
namespace LogUILibrary.Services
{
    public interface IShowWindowService
    {
        bool ShowDialog(string windowType, object viewModel);
        void ShowWindow(string windowType, object viewModel);

        bool ShowDialog(object viewModel, string title = null);
        void ShowWindow(object viewModel);
    }
}
