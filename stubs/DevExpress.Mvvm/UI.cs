// Stand-in for the WPF side of DevExpress.Mvvm (not served by any registry): services declared in
// XAML through Interaction.Behaviors register themselves in their element's view model.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;

namespace DevExpress.Mvvm.UI
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TargetTypeAttribute : Attribute
    {
        public TargetTypeAttribute(Type targetType)
        {
        }
    }

    /// <summary>
    /// A service attached to an element; it registers itself, under Name, in the service container
    /// of the element's DataContext whenever that changes.
    /// </summary>
    public abstract class ServiceBase : DependencyObject
    {
        public string Name { get; set; }

        public FrameworkElement AssociatedObject { get; private set; }

        internal void Attach(FrameworkElement element)
        {
            AssociatedObject = element;
            element.DataContextChanged += (s, e) => Register();
            Register();
        }

        void Register()
        {
            (AssociatedObject.DataContext as ISupportServices)?.ServiceContainer.RegisterService(Name, this);
        }
    }

    public abstract class ViewServiceBase : ServiceBase
    {
    }

    public class OpenFileDialogService : ServiceBase, IOpenFileDialogService
    {
        class FileInfoWrapper : IFileInfo
        {
            readonly string _FileName;

            public FileInfoWrapper(string fileName)
            {
                _FileName = fileName;
            }

            public string DirectoryName
            {
                get { return Path.GetDirectoryName(_FileName); }
            }

            public string GetFullName()
            {
                return _FileName;
            }
        }

        public string Filter { get; set; }

        public IEnumerable<IFileInfo> Files { get; private set; }

        public bool ShowDialog(string directoryName)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Filter, Multiselect = true, InitialDirectory = directoryName };
            var result = dialog.ShowDialog(Window.GetWindow(AssociatedObject)) == true;
            Files = dialog.FileNames.Select(f => (IFileInfo)new FileInfoWrapper(f)).ToList();
            return result;
        }
    }
}

namespace DevExpress.Mvvm.UI.Interactivity
{
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(ObservableCollection<UI.ServiceBase>), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Created on first use, so XAML can add services to it; each added service is attached to
        /// the element.
        /// </summary>
        public static ObservableCollection<UI.ServiceBase> GetBehaviors(DependencyObject element)
        {
            var behaviors = (ObservableCollection<UI.ServiceBase>)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new ObservableCollection<UI.ServiceBase>();
                behaviors.CollectionChanged += (s, e) =>
                {
                    if (e.Action == NotifyCollectionChangedAction.Add)
                        foreach (UI.ServiceBase service in e.NewItems)
                            service.Attach((FrameworkElement)element);
                };
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
