using System.Windows;

namespace HttpLogBrowser.Views
{
    /// <summary>
    /// The about box of an AboutControlViewModel.
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
