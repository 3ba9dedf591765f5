using System.Windows;

namespace HttpLogBrowser.Views
{
    /// <summary>
    /// The wizard of an HttpLogWizardViewModel: the logs to load and their settings.
    /// </summary>
    public partial class HttpLogWizardView : Window
    {
        public HttpLogWizardView()
        {
            InitializeComponent();
        }

        void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
