/*
 * Provides F1-style help for WPF elements. When a FrameworkElement executes
 * ApplicationCommands.Help, the help file in HelpFile opens through Windows Forms Help, at the
 * topic named by the Keyword attached property of the element the command came from. The command
 * binding is registered in the static constructor, so it exists only once the class has been
 * touched, for example by setting HelpFile or using Keyword.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace LogUILibrary.Helpers
{
    public class HelpProvider
    {
        public static readonly DependencyProperty KeywordProperty;
        static HelpProvider()
        {
            KeywordProperty = DependencyProperty.RegisterAttached("Keyword", typeof(string), typeof(HelpProvider));
            //这里用到了全局事件的注册，也就是说按下Help键的时候，也包括F1在内，在不同控件和窗口上按下都会触发这个事件。  
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(ApplicationCommands.Help, Executed, CanExecute));
        }
        public static string HelpFile { get; set; }
        static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // Without a HelpFile the command stays disabled and nothing opens.
            if (sender is FrameworkElement && !string.IsNullOrEmpty(HelpFile))
                args.CanExecute = true;
        }
        static void Executed(object sender, ExecutedRoutedEventArgs args)
        {
            // Keyword is not registered as inherited, so only the original source element's own
            // value counts; an unset or empty keyword opens the file at its default page.
            Show(GetKeyword(args.OriginalSource as DependencyObject));
        }
        static void Show()
        {
            Show(string.Empty);
        }
        static void Show(string keyword)
        {
            if (!string.IsNullOrEmpty(keyword))
            {
                Help.ShowHelp(null, HelpFile, keyword);
            }
            else
            {
                Help.ShowHelp(null, HelpFile);
            }
        }
        public static string GetKeyword(DependencyObject d)
        {
            return (string)d.GetValue(KeywordProperty);
        }
        public static void SetKeyword(DependencyObject d, string value)
        {
            d.SetValue(KeywordProperty, value);
        }
    }   
}
