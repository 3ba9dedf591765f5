// Stand-in for DevExpress.Mvvm's view model base classes and service container (not served by any
// registry): only the members that the program calls, written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            RaisePropertyChanged(((MemberExpression)expression.Body).Member.Name);
        }

        /// <summary>
        /// Returns false, and raises nothing, when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> expression)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(expression);
            return true;
        }

        internal void RaisePropertyChangedInternal(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }

    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportServices
    {
        ServiceContainer ServiceContainer { get; }
    }

    public abstract class ViewModelBase : BindableBase, ISupportServices, ISupportParentViewModel
    {
        ServiceContainer _ServiceContainer;

        public object ParentViewModel { get; set; }

        public ServiceContainer ServiceContainer
        {
            get { return _ServiceContainer ?? (_ServiceContainer = new ServiceContainer(this)); }
        }
    }

    /// <summary>
    /// Services registered by key or found by type; a look-up that finds nothing here asks the
    /// owner's parent view model.
    /// </summary>
    public class ServiceContainer
    {
        readonly object _Owner;
        readonly List<KeyValuePair<string, object>> _Services = new List<KeyValuePair<string, object>>();

        public ServiceContainer(object owner)
        {
            _Owner = owner;
        }

        public void RegisterService(string key, object service)
        {
            _Services.RemoveAll(x => x.Key == key && key != null || ReferenceEquals(x.Value, service));
            _Services.Add(new KeyValuePair<string, object>(key, service));
        }

        public T GetService<T>(string key = null) where T : class
        {
            foreach (var pair in _Services)
                if ((key == null || pair.Key == key) && pair.Value is T)
                    return (T)pair.Value;
            var parent = (_Owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices;
            return parent?.ServiceContainer.GetService<T>(key);
        }
    }
}
